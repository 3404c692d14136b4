using EntityStates;
using UnityEngine;

namespace NS_WelsaTec
{
    // The state DiosHead puts each frozen enemy in: the body holds still until duration has passed,
    // then its machine goes back to its main state.
    public class TimeStopFreezeState : EntityState
    {
        public float duration;

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (rigidbodyMotor != null)
            {
                rigidbodyMotor.moveVector = Vector3.zero;
            }

            // fixedAge counts from entering this state, so a duration of zero or less ends the
            // freeze on the first tick.
            if (fixedAge >= duration)
            {
                outer.SetNextStateToMain();
            }
        }
    }
}
