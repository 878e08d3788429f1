using System;
using UnityEngine;

namespace BELREDOR.Service
{

    // 加减乘除
    public enum Operator
    {
        Add, Sub, Multiply, Divide
    }
    
    /// <summary>
    /// 儿童锁服务
    /// </summary>
    public static class ChildLockServices
    {
        /// <summary>
        /// 获取要进行计算的数字
        /// </summary>
        /// <param name="max">数字最大值</param>
        /// <returns></returns>
        public static int GetFactor(int max)
        {
            System.Random random = new System.Random();
            // The upper bound is exclusive, so the result is 0 to max-1. max 0 gives 0, and a
            // negative max throws.
            return random.Next(0, max);
        }

        /// <summary>
        /// 获取运算符号
        /// </summary>
        /// <returns></returns>
        public static Operator GetOperator()
        {
            System.Random random = new System.Random();
            // The exclusive bound 3 yields only indices 0 to 2, which are Add, Sub and Multiply.
            return (Operator)random.Next(0, 3);
        }
        
        /// <summary>
        /// 计算
        /// </summary>
        /// <param name="factor1">计算的数1</param>
        /// <param name="factor2">计算的数2</param>
        /// <param name="op">运算符</param>
        /// <returns></returns>
        public static int Calculation(int factor1,int factor2,Operator op)
        {
            switch (op)
            {
                case Operator.Add:
                    return factor1 + factor2;
                case Operator.Sub:
                    // Equation shows the larger number first, so the answer is the difference
                    // of the two, never negative.
                    return Math.Abs(factor1 - factor2);
                case Operator.Multiply:
                    return factor1 * factor2;
                case Operator.Divide:
                    // Integer division truncates, so 7/2 gives 3, and factor2 of 0 throws
                    // DivideByZeroException.
                    return factor1 / factor2;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// 组装显示的算式
        /// </summary>
        /// <param name="factor1"></param>
        /// <param name="factor2"></param>
        /// <param name="op"></param>
        /// <returns></returns>
        public static string Equation(int factor1,int factor2,Operator op)
        {
            switch (op)
            {
                case Operator.Add:
                    return factor1 + "+" + factor2+"=";
                case Operator.Sub:
                    // The larger number is shown first, so the displayed subtraction never reads
                    // as a negative answer.
                    if (factor1 > factor2)
                    {
                        return factor1 + "-" + factor2 + "=";
                    }
                    else
                    {
                        return factor2 + "-" + factor1 + "=";
                    }

                case Operator.Multiply:
                    return factor1 + "*" + factor2+"=";
                case Operator.Divide:
                    // A division is only shown when it is exact and the divisor is non-zero.
                    // Otherwise the same numbers are shown as an addition.
                    if (factor2 != 0 && factor1 % factor2 == 0)
                    {
                        return factor1 + "/" + factor2+"=";
                    }
                    else
                    {
                        return factor1 + "+" + factor2+"=";
                    }
                default:
                    return null;
            }
        }
        
        
    }
}
