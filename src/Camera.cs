using SdlDotNet.Core;
using System;

namespace RPG
{
    public class Camera
    {
        public Vector position;
        private Vector velocity = new Vector(0, 0, 0);
        public float smoothTime;
        public float snapDistance;
        private const float springConstant = 1f;
        public Camera(Vector position, float smoothTime = 0, float snapDistance = 0)
        {
            this.position = position;
            this.smoothTime = smoothTime;
            this.snapDistance = snapDistance;
        }
        public Vector SmoothDamp (Vector target)
        {
            // Modifier on position representing dampening
            if (smoothTime >= 1)
                return target;


            // Only the copy returned is moved; the stored position is left for the caller to
            // update, and a smoothTime of 1 or more has already returned the target.
            Vector difference = target-position;

            // Only do anything if we need to, we know we need to when the difference is larger than the given distance
            if (Math.Abs(difference.X) < snapDistance && Math.Abs(difference.Y) < snapDistance && Math.Abs(difference.Z) < snapDistance)
                return target;


            // Spring force toward the target, damped by twice the root of the spring constant so
            // the motion settles without oscillating, with a mass of 1.
            Vector force = difference * springConstant; // Hooke's law
            force -= velocity * 2 * (float)Math.Sqrt(1 * springConstant);
            velocity += force * smoothTime;
            Vector change = velocity * smoothTime;


            // If the change is greater than the target, just go straight to the target position
            if (Tools.GreaterThanOrEqualTo(change, difference, true, true))
            {
                Console.WriteLine();
                return target;
            }
            else
            {
                // NaN components are reset to the origin before adding the step, so one bad value
                // does not spread into every later frame.
                if (float.IsNaN(position.X))
                    position.X = 0;
                if (float.IsNaN(position.Y))
                    position.Y = 0;
                if (float.IsNaN(position.Z))
                    position.Z = 0;

                return position + change;
            }
        }
    }
}
