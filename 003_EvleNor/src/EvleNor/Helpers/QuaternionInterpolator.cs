/*
 * Rotates from start to finish as time is fed in through Lerp or Slerp, which share one
 * elapsed-time counter, and tests how close a rotation is to finish by angle.
 */
using UnityEngine;

namespace EvleNor.Helpers
{
    //Interpolate rotations between quaternions
    public class QuaternionInterpolator
    {
        public Quaternion start;
        public Quaternion finish;
        public float startTime;
        public float timeRotating;
        public float speed = 1.0f;

        public QuaternionInterpolator(Quaternion start, Quaternion finish, float speed)
        {
            this.start = start;
            this.finish = finish;
            this.speed = speed;
            this.startTime = Time.time;
        }

        /// <summary>
        /// Returns the current interpolated rotation
        /// </summary>
        public Quaternion Lerp(float deltaTime)
        {
            timeRotating += deltaTime;
            // t is speed times elapsed time, and Unity clamps it to 1, so speed 0.5 reaches finish
            // after 2 seconds of accumulated deltaTime.
            return Quaternion.Lerp(start, finish, speed * timeRotating);
        }

        public Quaternion Slerp(float deltaTime)
        {
            timeRotating += deltaTime;
            return Quaternion.Slerp(start, finish, speed * timeRotating);
        }

        public bool ReachedEnd(Quaternion current, float approximation)
        {
            // The angle is in degrees, and the result is true only when it is strictly under
            // approximation; every call logs the angle.
            float angle = Quaternion.Angle(current, finish);
            Debug.Log("angle " + angle);
            if (angle < approximation)
            {
                return true;
            }
            else
            {
                return false;
            }
        }


    }


}
