using System;

namespace Branevia.HorizonChase.Replay.Util
{
    /// <summary>
    /// Ordinary least-squares fit over a slice of paired arrays.
    /// </summary>
    public class MathUtils
    {
        /// <summary>
        /// Calculate linear regression 
        /// Equation is of the form: y = mx + b
        /// </summary>
        /// <param name="xVals">X input values</param> 
        /// <param name="yVals">Y input values</param>
        /// <param name="inclusiveStart">Start index. e.g., 0</param>
        /// <param name="exclusiveEnd">End index (exclusive). e.g., values.Length</param>
        /// <param name="yintercept">Returned y-intercept</param>
        /// <param name="slope">Returned slope</param>
        public static void LinearRegression(double[] xVals, double[] yVals, int inclusiveStart, int exclusiveEnd, out double yintercept, out double slope)
        {
            double rsquared;
            LinearRegression(xVals, yVals, inclusiveStart, exclusiveEnd, out rsquared, out yintercept, out slope);
         }
 
        /// <summary>
        /// Calculate linear regression 
        /// Equation is of the form: y = mx + b
        /// </summary>
        /// <param name="xVals">X input values</param> 
        /// <param name="yVals">Y input values</param>
        /// <param name="inclusiveStart">Start index. e.g., 0</param>
        /// <param name="exclusiveEnd">End index (exclusive). e.g., values.Length</param>
        /// <param name="rsquared">Returned r^2 value</param>
        /// <param name="yintercept">Returned y-intercept</param>
        /// <param name="slope">Returned slope</param>
        public static void LinearRegression(double[] xVals, double[] yVals, int inclusiveStart, int exclusiveEnd, 
                                            out double rsquared, out double yintercept, out double slope)
        {
            double sumOfX = 0;
            double sumOfY = 0;
            double sumOfXSq = 0;
            double sumOfYSq = 0;
            double ssX = 0;
            double sumCodeviates = 0;
            double sCo = 0;
            // An empty range gives count 0, and equal x values give ssX 0. Both lead to NaN or
            // infinite results rather than an exception.
            double count = exclusiveEnd - inclusiveStart;
 
            for (int ctr = inclusiveStart; ctr < exclusiveEnd; ctr++) {
                double x = xVals[ctr];
                double y = yVals[ctr];
                sumCodeviates += x * y;
                sumOfX += x;
                sumOfY += y;
                sumOfXSq += x * x;
                sumOfYSq += y * y;
            }
            ssX = sumOfXSq - ((sumOfX * sumOfX) / count);
            double RNumerator = (count * sumCodeviates) - (sumOfX * sumOfY);
            // This is the product of the x and y variance terms scaled by count². If every y value
            // is equal it is 0, and rsquared becomes NaN.
            double RDenom = (count * sumOfXSq - (sumOfX * sumOfX)) * (count * sumOfYSq - (sumOfY * sumOfY));
            sCo = sumCodeviates - ((sumOfX * sumOfY) / count);
 
            double meanX = sumOfX / count;
            double meanY = sumOfY / count;
            double dblR = RNumerator / Math.Sqrt(RDenom);
            rsquared = dblR * dblR;
            // For points (1,2), (2,4) and (3,6): sCo = 28 − 36 = ... wait, sCo = 28 − 12·6/3 = 4
            // and ssX = 14 − 36/3 = 2, so the slope is 2 and the intercept is 4 − 2·2 = 0.
            yintercept = meanY - ((sCo / ssX) * meanX);
            slope = sCo / ssX;
        }
        
    }
}
