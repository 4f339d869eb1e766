using System;
using System.Collections.Generic;
using System.Linq;
using ECalendar.Common;
using Xunit;

namespace ECalendar.Tests
{
    public class ReminderTests
    {
        [Fact]
        public void PeopleByFirstNamePutsNamesUnderTheirInitials()
        {
            TestPhone.Restart();
            List<Person> persons = new[] { "张三", "Tom", "李四", "赵六", "阿明", "110", "Иван" }
                .Select(n => new Person(n, default(DateTime), PinyinHelper.GetPinyin(n))).ToList();

            PeopleByFirstName groups = new PeopleByFirstName(persons);

            Assert.Equal(28, groups.Count);
            Func<string, string> names = key => string.Join(",", groups.Single(g => g.Key == key).Select(p => p.DisplayName));
            Assert.Equal("赵六,张三", names("z"));
            Assert.Equal("李四", names("l"));
            Assert.Equal("阿明", names("a"));
            Assert.Equal("Tom", names("t"));
            Assert.Equal("110", names("#"));
            Assert.Equal("Иван", names("🌐"));
        }
    }
}
