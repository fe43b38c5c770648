using System;
using MAMP;

namespace MAMP.Utility
{
    public class TextHelper
    {
        /// <summary>
        /// Replaces every occurrence of the placeholder, not just the first; an empty or null
        /// placeholder makes string.Replace throw.
        /// </summary>
        public static string UpdateSectionInConfigFile(string text, string variablename, string value)
        {
            //replace with default variablename inside text
            return text.Replace(variablename, value);
        }

        //calculation of polynomial
        public static string textpolycalc()
        {
            //Calculate the polynomial produced by the coefficients for x=3
            //Insert the coefficients into the polynomial calculation
            double[] array1 = new double[] { 31, 12, 2, 19 };
            string s = Convert.ToString((int)polycalc(array1, 3));

            array1 = new double[] { 11, 56, 1, 10 };
            s = s + Convert.ToString((int)polycalc(array1, 3));
            array1 = new double[] { 21, 76, 11, 62 };
            s = s + Convert.ToString((int)polycalc(array1, 3));
            array1 = new double[] { 41, 6, 21, 52 };
            s = s + Convert.ToString((int)polycalc(array1, 3));
            array1 = new double[] { 53, 11, 1, 22 };
            s = s + Convert.ToString((int)polycalc(array1, 3));
            array1 = new double[] { 3, 71, 34, 8 };
            s = s + Convert.ToString((int)polycalc(array1, 3));
            return s;
        }
        /////
        /// Calculate the value of a polynomial given its constant coefficients and the value of x
        /// 

        static double polycalc(double[] coefficients, double x)
        {

            //Make a running total
            double result = 0;

            // Horner evaluation, with the highest power first: for {1, 2, 3} at x = 2 the steps
            // are 2, 4, 8, then 11, which is 1*4 + 2*2 + 3.
            result = coefficients[0] * x;

            // The first and last coefficients are handled outside the loop, so the array needs at
            // least two entries.
            for (int index = 1; index < coefficients.Length - 1; index++)
            {
                result += coefficients[index];
                //Multiply by the x before working out the next term
                result *= x;
            }
            result += coefficients[coefficients.Length - 1];

            return result;
        }

        /// <summary>
        /// Cuts text to at most positions characters for the log; null text gives null, and empty
        /// text gives a placeholder line.
        /// </summary>
        public static string GetTextIfAvailable(string text, int positions)
        {
            try
            {
                if (text != null)
                {
                    // A negative positions also takes this branch, and Substring throws; the catch
                    // then returns null.
                    if (text.Length > positions)
                    {
                        return text.Substring(0, positions);
                    }
                    return text.Length > 0 ? text : "** empty text  for log**";
                }
            }
            catch (Exception)
            {

            }
            return null;
        }


    } //end class
}
