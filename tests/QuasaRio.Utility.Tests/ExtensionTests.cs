/*
 * xUnit tests that pin the library's extension helpers to exact outputs. They cover tree building
 * from flat Id/ParentId lists, ordering by a text spec, paging, splitting and filtering lists, day
 * boundaries and date text, expression composition, month-week splitting and user-name generation.
 * Most checks compare serialized JSON, so property order and the added Children property are part
 * of what is tested.
 */
using System.Linq.Expressions;
using Newtonsoft.Json;
using QuasaRio.Utility.Extensions;
using Xunit;

namespace QuasaRio.Utility.Tests
{
    public class ExtensionTests
    {
        class Node
        {
            public int Id { get; set; }
            public int ParentId { get; set; }
            public string Name { get; set; }
        }

        /// <summary>
        /// Node 1 is the only root (ParentId 0). Nodes 2 and 4 hang under it and 3 under 2, giving
        /// three levels.
        /// </summary>
        static readonly List<Node> Nodes = new()
        {
            new Node { Id = 1, ParentId = 0, Name = "根" },
            new Node { Id = 2, ParentId = 1, Name = "甲" },
            new Node { Id = 3, ParentId = 2, Name = "乙" },
            new Node { Id = 4, ParentId = 1, Name = "丙" },
        };

        [Fact]
        public void ToTree_OnObject_NestsChildrenUnderParent()
        {
            // Casting to object selects the untyped ToTree overload, which must nest exactly like
            // the typed one.
            var tree = ((object)Nodes).ToTree("Id", "ParentId", 0);

            Assert.Equal("[{\"Id\":1,\"ParentId\":0,\"Name\":\"根\",\"Children\":[{\"Id\":2,\"ParentId\":1,\"Name\":\"甲\",\"Children\":[{\"Id\":3,\"ParentId\":2,\"Name\":\"乙\",\"Children\":[]}]},{\"Id\":4,\"ParentId\":1,\"Name\":\"丙\",\"Children\":[]}]}]",
                JsonConvert.SerializeObject(tree));
        }

        [Fact]
        public void ToTree_AndGetNodes_OnTypedList()
        {
            var tree = Nodes.ToTree("Id", "ParentId", 0);
            Assert.Equal("[{\"Id\":1,\"ParentId\":0,\"Name\":\"根\",\"Children\":[{\"Id\":2,\"ParentId\":1,\"Name\":\"甲\",\"Children\":[{\"Id\":3,\"ParentId\":2,\"Name\":\"乙\",\"Children\":[]}]},{\"Id\":4,\"ParentId\":1,\"Name\":\"丙\",\"Children\":[]}]}]",
                JsonConvert.SerializeObject(tree));

            var nodes = Nodes.GetNodes("Id", "ParentId", 1);
            // GetNodes from 1 returns the descendants flat in the order 2, 3, 4, without the root.
            // Only node 3 serializes with an empty Children list.
            Assert.Equal("[{\"Id\":2,\"ParentId\":1,\"Name\":\"甲\"},{\"Id\":3,\"ParentId\":2,\"Name\":\"乙\",\"Children\":[]},{\"Id\":4,\"ParentId\":1,\"Name\":\"丙\"}]",
                JsonConvert.SerializeObject(nodes));
            // A property name the type lacks fails with a plain Exception carrying this exact
            // message.
            Assert.Equal("必须提供对象中所包含的字段", Assert.Throws<Exception>(() => Nodes.ToTree("Id", "Missing", 0)).Message);
        }

        record Person(string Name, int Age);

        [Fact]
        public void ListExtension_OrdersPagesSplitsAndConverts()
        {
            var people = new[] { new Person("b", 2), new Person("a", 1), new Person("b", 5) }.AsQueryable();

            // Keys are comma-separated, each with its own direction. Name ascending puts "a"
            // first, then the two "b" rows go by Age descending, 5 before 2.
            Assert.Equal(new[] { "a1", "b5", "b2" }, people.OrderBy("Name asc,Age desc").Select(p => p.Name + p.Age));
            Assert.Equal(new[] { 5, 2, 1 }, people.OrderBy("Age DESC").Select(p => p.Age));
            // An empty order string leaves the source order 2, 1, 5.
            Assert.Equal(new[] { 2, 1, 5 }, people.OrderBy("").Select(p => p.Age));
            // Page indexes start at 1, and total counts every row before paging, here 3.
            Assert.Equal(new[] { "a" }, people.OrderBy("Name asc").Pageing(1, 1, out int total).Select(p => p.Name));
            Assert.Equal(3, total);
            // Page 3 of size 10 over 1..25 skips 20 rows and returns the last 5.
            Assert.Equal(new[] { 21, 22, 23, 24, 25 }, Enumerable.Range(1, 25).Pageing(3, 10, out total));
            Assert.Equal(25, total);
            // ToPageResult wraps the rows unchanged and takes total as given, even when it differs
            // from the row count.
            var page = new[] { 1 }.ToPageResult(2, 10, 11);
            Assert.Equal((2, 10, 11L, "[1]"), (page.PageIndex, page.PageSize, page.Total, JsonConvert.SerializeObject(page.Rows)));

            // Split keeps order and leaves the remainder in the last batch: 10 items in threes
            // give 3, 3, 3, 1. A size of 0 gives no batches.
            Assert.Equal(new[] { 3, 3, 3, 1 }, Enumerable.Range(1, 10).ToList().Split(3).Select(b => b.Count));
            Assert.Empty(Enumerable.Range(1, 10).ToList().Split(0));
            // Exclude drops the listed values, ignores ones not present, and treats a null list as
            // empty.
            Assert.Equal(new[] { "a", "c" }, new List<string> { "a", "b", "c" }.Exclude("b", "x"));
            Assert.Empty(((List<string>)null).Exclude("a"));
            Assert.Equal(new[] { 1, 2 }, new List<object> { 1, 2 }.ToType<int>());
            // With false, only the named properties are kept; with true, as the next line shows,
            // the named ones are dropped.
            Assert.Equal("[{\"Name\":\"根\"},{\"Name\":\"甲\"},{\"Name\":\"乙\"},{\"Name\":\"丙\"}]", JsonConvert.SerializeObject(Nodes.ToMapNewArry(false, "Name")));
            Assert.Equal("[{\"Id\":1,\"Name\":\"根\"}]", JsonConvert.SerializeObject(Nodes.Take(1).ToMapNewArry(true, new[] { "ParentId" }, null)));
        }

        [Fact]
        public void DateHelpers_GiveDayBoundsAndText()
        {
            var day = new DateTime(2026, 12, 14, 10, 20, 30);

            // DateTimeMax is 23:59:59 of the same day, not the last tick, and DateTimeMix is
            // midnight. StringHelper must agree with DateTimeExtension.
            Assert.Equal((new DateTime(2026, 12, 14, 23, 59, 59), new DateTime(2026, 12, 14)), (DateTimeExtension.DateTimeMax(day), DateTimeExtension.DateTimeMix(day)));
            Assert.Equal((new DateTime(2026, 12, 14, 23, 59, 59), new DateTime(2026, 12, 14)), (StringHelper.DateTimeMax(day), StringHelper.DateTimeMix(day)));
            // The default format is yyyy-MM-dd HH:mm:ss, and 1900-01-01 prints as an empty string.
            Assert.Equal(("2026-12-14 10:20:30", "", "12/14"), (DateTimeExtension.DateTimeToString(day), DateTimeExtension.DateTimeToString(new DateTime(1900, 1, 1)), DateTimeExtension.DateTimeToString(day, "MM/dd")));
            Assert.Equal(("2026-12-14 10:20:30", "", "12/14"), (StringHelper.DateTimeToString(day), StringHelper.DateTimeToString(new DateTime(1900, 1, 1)), StringHelper.DateTimeToString(day, "MM/dd")));
            // A custom name array is indexed from Sunday; 14 Dec 2026 is a Monday, so "Mon" is
            // picked.
            Assert.Equal(("周一", "Mon"), (DateTimeExtension.DateTimeToWeekDayString(day), DateTimeExtension.DateTimeToWeekDayString(day, new[] { "Sun", "Mon", "Tue", "Wed", "Thu", "Fri", "Sat" })));
            Assert.Equal("周日", StringHelper.DateTimeToWeekDayString(day.AddDays(6)));
        }

        [Fact]
        public void Compose_UsesFirstLambdasParameters_AndDistinctByKeepsFirst()
        {
            Expression<Func<int, bool>> first = x => x > 1;
            Expression<Func<int, bool>> second = y => y < 5;

            // The result reuses the first lambda's parameter object and carries the second body
            // over to it, so it accepts only 1 < x < 5.
            var both = first.Compose(second, Expression.AndAlso);

            Assert.Same(first.Parameters[0], both.Parameters[0]);
            var f = both.Compile();
            Assert.True(f(3));
            Assert.False(f(5));
            Assert.False(f(1));
            // DistinctBy keeps the first item per key, so "b5" is dropped after "b2".
            Assert.Equal(new[] { "b2", "a1" }, ExpressionExtention.DistinctBy(new[] { "b2", "a1", "b5" }, x => x[0]));
        }

        [Fact]
        public void GetMonthWeekList_SplitsMonthIntoMondayToSundayWeeks()
        {
            // December 2026 starts on a Tuesday, so week 1 covers 1 to 6 December and week 2
            // starts Monday the 7th. The first and last weeks are clipped to the month, ending on
            // the 31st.
            var weeks = new DateTime(2026, 12, 15).GetMonthWeekList();

            Assert.Equal(new[] { 1, 2, 3, 4, 5 }, weeks.Select(w => w.Week));
            Assert.Equal(new DateTime(2026, 12, 1), weeks[0].StartTime);
            Assert.Equal(new DateTime(2026, 12, 6, 23, 59, 59), weeks[0].StopTime);
            Assert.Equal(new DateTime(2026, 12, 7), weeks[1].StartTime);
            Assert.Equal(new DateTime(2026, 12, 31, 23, 59, 59), weeks[4].StopTime);
        }

        [Fact]
        public void CreateUserName_GivesUniqueNames()
        {
            // 5000 calls in a tight loop check that names stay distinct even when generated back
            // to back.
            var names = Enumerable.Range(0, 5000).Select(_ => StringHelper.CreateUserName()).ToList();

            Assert.All(names, n => Assert.StartsWith("UU", n));
            Assert.Equal(names.Count, names.Distinct().Count());
        }
    }
}
