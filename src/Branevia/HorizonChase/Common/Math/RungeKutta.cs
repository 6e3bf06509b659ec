/*
 * Advances a 1-D position and velocity through one time step under an acceleration that can vary
 * within the step, using fourth-order Runge–Kutta stages at offsets 0, half and full step. The
 * first overload wraps a constant acceleration and returns only the new position.
 */
using System;
using UnityEngine;

//
// Example of a RK4 to solve an acceleration dependent on time.
//
namespace Branevia.HorizonChase.Common.Math
{
    public static class RungeKutta
    {
        private struct RkState
        {
            public float x;  // state (in our chapter, object's 1-D coordinate)
            public float v;  // "velocity"
        }

        private struct RkDerivative
        {
            public float dx; // "velocity"
            public float dv; // "acceleration"
        }

        /// <summary>
        /// A stage's position rate is the starting velocity plus the previous stage's acceleration
        /// times the stage offset; acceleration receives that offset, not an absolute time.
        /// </summary>
        private static RkDerivative RkEvaluate(RkState initial, float dt, RkDerivative d,
            Func<float, float> acceleration)
        {
            RkDerivative output;
            output.dx = initial.v + d.dv * dt;
            // The acceleration function receives the elapsed time within the step.
            output.dv = acceleration(dt);

            return output;
        }

        public static float Evaluate(float value, float speed, float acceleration, float step)
        {
            System.Func<float, float> accFunc = (float time) => { return acceleration; };
            float v = value;
            Evaluate(ref v, ref speed, accFunc, step);

            return v;
        }

        public static void Evaluate(ref float value, ref float speed, Func<float, float> acceleration, float step)
        {
            RkState initial;
            initial.x = value;
            initial.v = speed;

            RkDerivative a, b, c, d;

            // The first stage gets a zero derivative, so its dx is just the starting velocity.
            a = RkEvaluate(initial, 0.0f * step, new RkDerivative(), acceleration);
            b = RkEvaluate(initial, 0.5f * step, a, acceleration);
            c = RkEvaluate(initial, 0.5f * step, b, acceleration);
            d = RkEvaluate(initial, 1.0f * step, c, acceleration);

            // Weights 1, 2, 2, 1 over 6. Example with constant acceleration 2, speed 0, step 1:
            // stage dx values 0, 1, 1, 2 give (0 + 4 + 2)/6 = 1, matching ½·2·1², and speed rises
            // by 2.
            float dxdt = 1.0f / 6.0f * (
                                   a.dx + 2.0f * (b.dx + c.dx) + d.dx
                               );

            float dvdt = 1.0f / 6.0f * (
                                   a.dv + 2.0f * (b.dv + c.dv) + d.dv
                               );

            value += dxdt * step;
            speed += dvdt * step;
        }
    }
}
