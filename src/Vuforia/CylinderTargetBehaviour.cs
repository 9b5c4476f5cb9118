/*
 * Vuforia cylinder target component, adding nothing to CylinderTargetAbstractBehaviour.
 */
namespace Vuforia
{
	public class CylinderTargetBehaviour : CylinderTargetAbstractBehaviour
    {
    }
}
