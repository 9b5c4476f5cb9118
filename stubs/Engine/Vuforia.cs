// Stand-in for the Vuforia AR SDK: the three base behaviours the app's AR object carries. There is
// no camera here, so they are plain behaviours.
using UnityEngine;

namespace Vuforia
{
	public class BackgroundPlaneAbstractBehaviour : MonoBehaviour { }

	public class CloudRecoAbstractBehaviour : MonoBehaviour { }

	public class CylinderTargetAbstractBehaviour : MonoBehaviour { }
}
