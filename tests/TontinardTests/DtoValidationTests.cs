/*
 * Checks that each decimal amount property on the DTOs passes its data-annotation validation, both
 * for a whole value and for a value with a fraction. It runs under the invariant culture and under
 * French, whose decimal separator is a comma. The current culture is switched for each pass and
 * restored in finally, so later code on the thread does not keep French.
 */
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using TontinardDtos;
using Xunit;

namespace TontinardTests
{
    public class DtoValidationTests
    {
        [Fact]
        public void AmountsAreValidWholeOrWithTheCultureSeparator()
        {
            var culture = CultureInfo.CurrentCulture;
            try
            {
                foreach (var current in new[] { CultureInfo.InvariantCulture, new CultureInfo("fr-FR") })
                {
                    CultureInfo.CurrentCulture = current;
                    foreach ((object dto, string member) in new (object, string)[] { (new Cashflow(), "Amount"), (new Loan(), "Amount"), (new Loan(), "RepaymentAmount"),
                        (new Tontine(), "ContributionAmount"), (new CashflowPublicAssociation(), "Amount"), (new LoanType(), "InterestRateInPercent"),
                        (new TontineRoundCashflow(), "Amount"), (new TontineParticipant(), "Amount") })
                    {
                        foreach (decimal amount in new[] { 10m, 10.5m })
                        {
                            // The message names the type, member, amount and culture, so one
                            // failing case can be told apart among the 2 × 8 × 2 = 32 runs.
                            Assert.True(Validator.TryValidateProperty(amount, new ValidationContext(dto) { MemberName = member }, null), $"{dto.GetType().Name}.{member} {amount} {current.Name}");
                        }
                    }
                }
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }
    }
}
