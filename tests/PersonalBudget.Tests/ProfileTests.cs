/*
 * Exercises Profile's static key-value store: setting, replacing and reading values, the two
 * behaviours on a missing key, and the key each PeriodType reads. It also checks that a Period
 * keeps its start, end and label through a round trip with DataContractSerializer.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using Xunit;

namespace PersonalBudget.Tests
{
    public class ProfileTests
    {
        [Fact]
        public void SetValueStoresAndReplacesValue()
        {
            // Profile is static, so a value set here stays visible to later tests in the same
            // process.
            Profile.SetValue("TestProfileValue", 1);
            Assert.Equal(1, Profile.GetValue("TestProfileValue"));

            Profile.SetValue("TestProfileValue", 2);
            object result;
            Assert.True(Profile.TryGetValue("TestProfileValue", out result));
            Assert.Equal(2, result);
            Assert.Equal(2, Profile.GetValue("TestProfileValue"));
        }

        [Fact]
        public void MissingKeyThrowsOnGetValueAndFailsTryGetValue()
        {
            // Assert.Throws matches the exception type exactly, so GetValue must throw Exception
            // itself and not a subclass.
            Assert.Throws<Exception>(() => Profile.GetValue("TestKeyThatNoTestStores"));

            object result = "old";
            // The result starts non-null, so the null check proves that TryGetValue overwrites it
            // on failure.
            Assert.False(Profile.TryGetValue("TestKeyThatNoTestStores", out result));
            Assert.Null(result);
        }

        [Fact]
        public void GetPeriodReadsTheKeyOfEachPeriodType()
        {
            Period spending = new Period(new DateTime(2024, 3, 4), new DateTime(2024, 3, 10), "W");
            Period revenue = new Period(new DateTime(2024, 3, 1), new DateTime(2024, 3, 31), "M");
            Period planned = new Period(new DateTime(2024, 3, 5), new DateTime(2024, 3, 5), "T");
            Profile.SetValue("SpendingPeriod", spending);
            Profile.SetValue("RevenuePeriod", revenue);
            Profile.SetValue("PlanPeriod", planned);

            Assert.Same(spending, Profile.GetPeriod(PeriodType.spending));
            Assert.Same(revenue, Profile.GetPeriod(PeriodType.revenue));
            Assert.Same(planned, Profile.GetPeriod(PeriodType.plannedSpending));
            // Casting 3 gives a PeriodType that GetPeriod has no key for, and the call throws.
            Assert.Throws<Exception>(() => Profile.GetPeriod((PeriodType)3));
        }

        [Fact]
        public void PeriodKeepsItsFieldsThroughDataContractSerializer()
        {
            // February 2024 has 29 days, so the end date is a valid leap day.
            Period period = new Period(new DateTime(2024, 2, 1), new DateTime(2024, 2, 29), "M");
            DataContractSerializer serializer = new DataContractSerializer(typeof(Period));
            Period copy;
            using (MemoryStream stream = new MemoryStream())
            {
                serializer.WriteObject(stream, period);
                stream.Position = 0;
                copy = (Period)serializer.ReadObject(stream);
            }

            Assert.Equal(period.start, copy.start);
            Assert.Equal(period.end, copy.end);
            Assert.Equal("M", copy.str);
        }
    }
}
