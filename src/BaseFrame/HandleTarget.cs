using UnityEngine;

namespace BaseFrame
{
    /// <summary>
    /// A target that keeps how far a tool has worked on it.
    /// </summary>
    public class HandleTarget : MonoBehaviour
    {
        public float userFloat;
    }
}
