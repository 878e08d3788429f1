/*
 * Checks the arithmetic gate in ChildLockServices. Calculation must give the value that the text
 * from Equation evaluates to, evaluated independently with DataTable.Compute, and randomly drawn
 * questions must stay within what the dialog's digit keys can enter.
 */
using System.Data;
using BELREDOR.Service;
using Xunit;

namespace PictureBooks.Tests
{
    public class ChildLockTests
    {
        /// <summary>Y3: the parental gate accepts the answer that the equation it shows works out to.</summary>
        [Theory]
        [InlineData(3, 7, Operator.Sub)]
        [InlineData(9, 2, Operator.Sub)]
        [InlineData(12, 5, Operator.Add)]
        [InlineData(6, 7, Operator.Multiply)]
        public void Y3_GateAcceptsTheAnswerOfTheShownEquation(int factor1, int factor2, Operator op)
        {
            string shown = ChildLockServices.Equation(factor1, factor2, op);
            Assert.EndsWith("=", shown);
            // Compute evaluates the equation without its trailing "=", so the answer comes from
            // the text the child sees, not from Calculation.
            int expected = System.Convert.ToInt32(new DataTable().Compute(shown.TrimEnd('='), null));

            Assert.Equal(expected, ChildLockServices.Calculation(factor1, factor2, op));
            // For (3, 7, Sub) this holds only if the shown equation subtracts the smaller factor
            // from the larger, giving 4 and not -4.
            Assert.True(expected >= 0, "the digit keys cannot enter a negative answer");
        }

        [Fact]
        public void Y3_QuestionsStayWithinTheDigitsAndOperatorsTheDialogOffers()
        {
            // Factors and operators are random, so 200 draws are taken to cover many combinations.
            for (int i = 0; i < 200; i++)
            {
                int f1 = ChildLockServices.GetFactor(20), f2 = ChildLockServices.GetFactor(10);
                Operator op = ChildLockServices.GetOperator();
                // GetFactor(20) is expected to stay between 0 and 19, and GetFactor(10) between 0
                // and 9.
                Assert.InRange(f1, 0, 19);
                Assert.InRange(f2, 0, 9);
                Assert.NotEqual(Operator.Divide, op);
                // The largest reachable answer is a product, 19 × 9 = 171, well inside three
                // digits.
                Assert.InRange(ChildLockServices.Calculation(f1, f2, op), 0, 999);
            }
        }
    }
}
