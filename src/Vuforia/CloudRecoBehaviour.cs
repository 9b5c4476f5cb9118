/*
 * Vuforia cloud recognition component; everything is inherited from CloudRecoAbstractBehaviour.
 */
using UnityEngine;


namespace Vuforia
{
    public class CloudRecoBehaviour : CloudRecoAbstractBehaviour
    {
    }
}
