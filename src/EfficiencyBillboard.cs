/*
 * Keeps a label object floating a fixed height above its target, turns it to match the main camera
 * each frame, and destroys the label once the target is gone.
 */
using UnityEngine;

namespace UtilitiesPP
{
    public class EfficiencyBillboard : MonoBehaviour
    {
        public GameObject Target;
        public float YOffset;

        private void LateUpdate()
        {
            if (Target == null)
            {
                Destroy(gameObject);
                return;
            }

            transform.position = Target.transform.position + new Vector3(0, YOffset, 0);
            var cam = Camera.main;
            if (cam != null)
                transform.rotation = cam.transform.rotation;
        }
    }
}
