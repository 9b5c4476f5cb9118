/*
 * Vuforia background plane component; all its behaviour comes from
 * BackgroundPlaneAbstractBehaviour.
 */
namespace Vuforia
{
    public class BackgroundPlaneBehaviour : BackgroundPlaneAbstractBehaviour
    {
    }
}
