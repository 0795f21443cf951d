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
            var tree = ((object)Nodes).ToTree("Id", "ParentId", 0);

            Assert.Equal("[{\"Id\":1,\"ParentId\":0,\"Name\":\"根\",\"Children\":[{\"Id\":2,\"ParentId\":1,\"Name\":\"甲\",\"Children\":[{\"Id\":3,\"ParentId\":2,\"Name\":\"乙\",\"Children\":[]}]},{\"Id\":4,\"ParentId\":1,\"Name\":\"丙\",\"Children\":[]}]}]",
                JsonConvert.SerializeObject(tree));
        }

        [Fact]
        public void Compose_UsesFirstLambdasParameters()
        {
            Expression<Func<int, bool>> first = x => x > 1;
            Expression<Func<int, bool>> second = y => y < 5;

            var both = first.Compose(second, Expression.AndAlso);

            Assert.Same(first.Parameters[0], both.Parameters[0]);
            var f = both.Compile();
            Assert.True(f(3));
            Assert.False(f(5));
            Assert.False(f(1));
        }

        [Fact]
        public void GetMonthWeekList_SplitsMonthIntoMondayToSundayWeeks()
        {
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
            var names = Enumerable.Range(0, 5000).Select(_ => StringHelper.CreateUserName()).ToList();

            Assert.All(names, n => Assert.StartsWith("UU", n));
            Assert.Equal(names.Count, names.Distinct().Count());
        }
    }
}
