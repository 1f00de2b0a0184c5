/*
 * Evaluates arithmetic and comparison expressions with DataTable.Compute. It either draws a random
 * value that makes a "$value" condition true, or computes a number after putting a reference value
 * in place of "$previous".
 */
using System;
using System.Linq;
using System.Data;
using System.Text.RegularExpressions;

namespace simiExecutEnviroment
{
    class Expression
    {
        public static char[] ExpressionChars = { '$', '>', '<', '=', '!', '+', '-', '*', '/' };
        public static long Calculate(string strExpression, int referValue)
        {
            DataTable dtble = new System.Data.DataTable();
            long val = 0;
            if (strExpression.Contains("$value"))
            {
                Random r = new Random();
                val = r.Next();
                string strtemp = strExpression.Replace("$value", val.ToString());
                Regex reg = new Regex(@"\d+");
                // The first number of the expression is the bound; candidates are drawn below and
                // above it.
                Match m = reg.Match(strExpression);
                int j = 0;
                // Draws until the condition is true, switching ranges each time. For "$value>100"
                // the first draw comes from r.Next(); then j=0 tries 0..100 and j=1 tries 100 up
                // to int.MaxValue.
                while (!(bool)dtble.Compute(strtemp, ""))
                {
                    if (j % 2 == 0)
                    {
                        val = r.Next(0, int.Parse(m.Value) + 1);
                    }
                    else
                    {
                        val = r.Next(int.Parse(m.Value), int.MaxValue);
                    }
                    strtemp = strExpression.Replace("$value", val.ToString());
                    j++;
                }
            }
            else
            {
                // For "$previous+1" with referValue 5, the text becomes "5+1", which computes to
                // 6.
                strExpression = strExpression.Replace("$previous", referValue.ToString());
                val = long.Parse(dtble.Compute(strExpression, "").ToString());
            }
            return val;
        }
    }
}
