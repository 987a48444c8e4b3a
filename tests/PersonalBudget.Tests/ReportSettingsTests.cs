/*
 * Checks that the report type names used in report links parse to the report enum values. It also
 * checks that two grouping names share one value while the with-expenses grouping differs.
 */
using System;
using Xunit;
using ReportType = PersonalBudget.GlobalVariables.ReportSettings.ReportType;
using GroupByType = PersonalBudget.GlobalVariables.ReportSettings.GroupByType;

namespace PersonalBudget.Tests
{
    public class ReportSettingsTests
    {
        [Fact]
        public void ReportLinkTypesParseToTheReportsTheSettingsPageOpens()
        {
            // reports.xaml.cs passes type=table|graph|pie, which ReportSettings parses with Enum.Parse.
            Assert.Equal(ReportType.ExpensesByGroups, Enum.Parse(typeof(ReportType), "table", true));
            Assert.Equal(ReportType.DynamicsOfExpenses, Enum.Parse(typeof(ReportType), "graph", true));
            Assert.Equal(ReportType.StructureOfExpenses, Enum.Parse(typeof(ReportType), "pie", true));
            // Categories and ByGroups are two names for one value, so either one compares equal to
            // a stored grouping of that value.
            Assert.Equal(GroupByType.Categories, GroupByType.ByGroups);
            Assert.NotEqual(GroupByType.ByGroups, GroupByType.ByGroupsWithExpenses);
        }
    }
}
