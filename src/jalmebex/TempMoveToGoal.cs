/*
 * Moves this object by its child Goal's local offset over `seconds` of held time, advancing only
 * on frames where the sibling ClickHoldLassoTeleport reports beingClicked.
 */
using UnityEngine;

namespace jalmebex
{
    public class TempMoveToGoal : MonoBehaviour
    {

        Vector3 goal;
        public float seconds = 1;
        Vector3 step;
        float stepCounter;
        ClickHoldLassoTeleport lasso;

        // Use this for initialization
        void Start()
        {

            goal = transform.Find("Goal").localPosition;
            stepCounter = seconds;
            // This is a velocity per second: a goal of (2,0,0) over 1 second moves 2 units each
            // second.
            step = goal / stepCounter;

            lasso = GetComponent<ClickHoldLassoTeleport>();

        }

        // Update is called once per frame
        void Update()
        {
            if (lasso.beingClicked && stepCounter > 0)
            {
                stepCounter -= Time.deltaTime;
                transform.position += step * Time.deltaTime;
            }
        }
    }
}
