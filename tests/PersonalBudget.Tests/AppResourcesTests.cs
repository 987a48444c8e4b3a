/*
 * Checks the localized strings: every public static string property of AppResources must return
 * text, and the transfer string must fill its two placeholders inside bold markup.
 */
using System.Linq;
using System.Reflection;
using PersonalBudget.Localization;
using Xunit;

namespace PersonalBudget.Tests
{
    public class AppResourcesTests
    {
        [Fact]
        public void EveryStringIsFoundAndNotEmpty()
        {
            var properties = typeof(AppResources).GetProperties(BindingFlags.Public | BindingFlags.Static)
                .Where(p => p.PropertyType == typeof(string)).ToList();

            // The count pins the number of strings, so adding or removing a resource string means
            // changing this number as well.
            Assert.Equal(141, properties.Count);
            Assert.All(properties, p => Assert.False(string.IsNullOrEmpty((string)p.GetValue(null)), p.Name));
        }

        [Fact]
        public void PlaceholderFormats()
        {
            Assert.Equal("transfer from <Bold>cash</Bold> to <Bold>card</Bold>",
                string.Format(AppResources.TRANSFER_FROM_TO, "cash", "card"));
        }
    }
}
