/*
 * Checks that DecisionCriteriaList yields exactly the five criterion names, in this order with
 * None last, and that every entry's value repeats its key.
 */
using System.Linq;
using Xunit;

namespace ZenraLix.Scheduler.Tests
{
    public class DecisionCriteriaConstantsTests
    {
        [Fact]
        public void DecisionCriteriaListNamesTheFiveCriteria()
        {
            var list = new DecisionCriteriaConstants().DecisionCriteriaList();

            Assert.Equal(new[] { "BasedOnCheckInDate", "BasedOnReservationDate", "BasedOnReservationCancel", "BasedOnReservationRenew", "None" },
                         list.Select(item => item.Key));
            Assert.All(list, item => Assert.Equal(item.Key, item.Value));
        }
    }
}
