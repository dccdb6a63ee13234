/*
 * Before each test it empties the customer and region data and inserts one region and four
 * customers through the Insert call: Ann 25, Bob 35, Cid 45 and Dan 35, with grades, birthdays,
 * channel flags and an optional region. Each test then sends a QueryByCriteria plan built from
 * filters, braces and operators. It compares either the customer names returned or the error text.
 * The expected arrays are compared in order, so they list names in the order the rows were
 * inserted.
 */
using System;
using System.Linq;
using VALRELIO.Runtime.WebUI.Direct;
using VALRELIO.Runtime.WebUI.Query;
using Xunit;
using static VALRELIO.Runtime.WebUI.Tests.Gateway;

namespace VALRELIO.Runtime.WebUI.Tests
{
    /// <summary>
    /// CriteriaBuilder's rules, seen through QueryByCriteria over four customers.
    /// </summary>
    public class CriteriaBuilderTests
    {
        /// <summary>
        /// xUnit makes a new instance for every test, so this reset and these inserts run before
        /// each one, and no test sees rows left by another.
        /// </summary>
        public CriteriaBuilderTests()
        {
            Clear(Customer);
            Clear(Region);
            // The Insert result is the new region's ID; Ann and Dan are linked to it, while Bob
            // and Cid have no region.
            long north = (long)Call("Insert", Entity(Region, new { Name = "North" }));
            Add("Ann", 25, "1990-05-01", "Normal", "Phone, Mail", north);
            Add("Bob", 35, "1985-01-15", "Silver", "Mail", null);
            Add("Cid", 45, "1979-12-31", "Gold", "Web", null);
            Add("Dan", 35, "1990-05-02", "Gold", "None", north);
        }

        /// <summary>
        /// A null region sends Region as null; otherwise it sends an object holding only the linked
        /// region's ID. Birthday, grade and channels go as strings for the call to convert.
        /// </summary>
        private static void Add(string name, int age, string birthday, string grade, string channels, long? region)
        {
            Call("Insert", Entity(Customer, new { Name = name, Age = age, Birthday = birthday, Grade = grade, Channels = channels,
                Region = region == null ? null : new { ID = region } }));
        }

        /// <summary>
        /// Reads the Entities array of a successful query and keeps each entity's Name, in the
        /// order returned.
        /// </summary>
        private static string[] Names(params QueryFilter[] filters)
        {
            return Call("QueryByCriteria", Plan(Customer, filters))["Entities"].Select(e => (string)e["Name"]).ToArray();
        }

        /// <summary>
        /// Joins the two message parts with a space, so the assertions can match a code and its
        /// detail, as in "WEB-000002 CONVERT_FAILURE: old, System.Int32".
        /// </summary>
        private static string Error(params QueryFilter[] filters)
        {
            DirectResponse response = Fail("QueryByCriteria", Plan(Customer, filters));
            return response.ResultMsg + " " + response.ResultDetailMsg;
        }

        [Fact]
        public void BracesAndOperators()
        {
            QueryFilter ann = Filter("Name", OpType.Eq, "Ann"), cid = Filter("Name", OpType.Eq, "Cid"), age35 = Filter("Age", OpType.Eq, "35");

            Assert.Equal(new[] { "Ann", "Cid" }, Names(Brace(), ann, Operator("OR"), cid, BraceEnd()));
            Assert.Equal(new[] { "Dan" }, Names(Brace(), age35, Operator("AND"), Filter("Grade", OpType.Eq, "Gold"), BraceEnd()));
            // NOT Age = 35 leaves the ages 25 and 45, which are Ann and Cid.
            Assert.Equal(new[] { "Ann", "Cid" }, Names(Brace(), Operator("NOT"), age35, BraceEnd()));
            // AND binds before OR
            Assert.Equal(new[] { "Ann", "Dan" }, Names(Brace(), ann, Operator("OR"), age35, Operator("AND"), Filter("Grade", OpType.Eq, "Gold"), BraceEnd()));
            // A brace given a connector, here Or, joins its members without explicit operators, so
            // this matches Name Ann or Name Cid.
            Assert.Equal(new[] { "Ann", "Cid" }, Names(Brace("Or"), ann, cid, BraceEnd()));
            // (Ann OR Age 35) AND Age >= 30: Ann passes the first part but is 25, so only Bob and
            // Dan, both 35, remain.
            Assert.Equal(new[] { "Bob", "Dan" }, Names(Brace(), Brace(), ann, Operator("OR"), age35, BraceEnd(), Operator("AND"), Filter("Age", OpType.Ge, "30"), BraceEnd()));
            // The same expression as above, written with brace-level connectors instead of
            // operators, gives the same two names.
            Assert.Equal(new[] { "Bob", "Dan" }, Names(Brace("And"), Brace("Or"), ann, age35, BraceEnd(), Filter("Age", OpType.Ge, "30"), BraceEnd()));
        }

        [Fact]
        public void EmptyValuesAreSkippedAndIsNullIsNot()
        {
            // Filters with an empty or null value are dropped, so this query has no condition and
            // returns all four customers.
            Assert.Equal(4, Names(Brace(), Filter("Name", OpType.Eq, ""), Operator("AND"), Filter("Age", OpType.Gt, null), BraceEnd()).Length);
            // The empty Name filter is dropped and only Age > 40 remains, which matches Cid alone.
            Assert.Equal(new[] { "Cid" }, Names(Brace(), Filter("Name", OpType.Eq, ""), Operator("AND"), Filter("Age", OpType.Gt, "40"), BraceEnd()));
            // IsN is kept even though its value is null, and it matches the two customers inserted
            // without a region.
            Assert.Equal(new[] { "Bob", "Cid" }, Names(Filter("Region", OpType.IsN, null)));
        }

        [Fact]
        public void InvalidPropertyAndValuesAreRefused()
        {
            Assert.StartsWith("WEB-000001 INVALID_FILTER_PROPERTY_NAME: " + Customer + ", Nickname", Error(Filter("Nickname", OpType.Eq, "x")));
            Assert.StartsWith("WEB-000002 CONVERT_FAILURE: old, System.Int32", Error(Filter("Age", OpType.Eq, "old")));
            Assert.StartsWith("WEB-000002 CONVERT_FAILURE: Platinum", Error(Filter("Grade", OpType.Eq, "Platinum")));
            // Eq refuses a comma-separated value with two items; the detail names the operator and
            // the raw value.
            Assert.StartsWith("WEB-000016 OPERATOR_NOT_ALLOW_MORE_THAN_ONE: Eq, Gold,Silver", Error(Filter("Grade", OpType.Eq, "Gold,Silver")));
            // A raw expression filter is refused, and the error text is expected to mention SQL.
            Assert.Contains("SQL", Error(new QueryFilter { Type = "Filter", Op = OpType.RawExpr, Value = "AGE > 1" }));
            // A value starting with "script:" is refused, with a message naming filterEngine.
            Assert.Contains("filterEngine", Error(Filter("Age", OpType.Eq, "script:1+1")));
        }

        [Fact]
        public void LikePatterns()
        {
            // Lk matches anywhere and ignores case: "an" is found in "Ann" and in "Dan". Llk "B"
            // matches names that start with B, and Rlk "d" matches names that end with d.
            Assert.Equal(new[] { "Ann", "Dan" }, Names(Filter("Name", OpType.Lk, "an")));
            Assert.Equal(new[] { "Bob" }, Names(Filter("Name", OpType.Llk, "B")));
            Assert.Equal(new[] { "Cid" }, Names(Filter("Name", OpType.Rlk, "d")));
        }

        [Fact]
        public void InLists()
        {
            Assert.Equal(new[] { "Ann", "Cid" }, Names(Filter("Age", OpType.In, "25,45")));
            // In with a single item acts like Eq, giving both 35-year-olds.
            Assert.Equal(new[] { "Bob", "Dan" }, Names(Filter("Age", OpType.In, "35")));
            Assert.Equal(new[] { "Bob", "Cid", "Dan" }, Names(Filter("Grade", OpType.In, "Silver,Gold")));
        }

        [Fact]
        public void DateOperators_EndDayIsIncluded()
        {
            // Dte includes the whole end day, so Dan, born 1990-05-02, is returned along with Ann.
            Assert.Equal(new[] { "Ann", "Dan" }, Names(Brace(), Filter("Birthday", OpType.Dts, "1990-05-01"), Operator("AND"), Filter("Birthday", OpType.Dte, "1990-05-02"), BraceEnd()));
            Assert.Equal(new[] { "Bob", "Cid" }, Names(Filter("Birthday", OpType.Lt, "1990-01-01")));
        }

        [Fact]
        public void EnumsLinksAndCompositeEnums()
        {
            Assert.Equal(new[] { "Cid", "Dan" }, Names(Filter("Grade", OpType.Eq, "Gold")));
            // Eq on the composite Channels enum matches any customer whose flags include Mail: Ann
            // has Phone and Mail, and Bob has Mail. In with Mail and Web adds Cid, while Dan, with
            // None, matches neither.
            Assert.Equal(new[] { "Ann", "Bob" }, Names(Filter("Channels", OpType.Eq, "Mail")));
            Assert.Equal(new[] { "Ann", "Bob", "Cid" }, Names(Filter("Channels", OpType.In, "Mail,Web")));
            // The region's ID is read back through a query, because the constructor does not keep
            // it. It is then passed to the link filter as a string.
            string north = Call("QueryByCriteria", Plan(Region))["Entities"][0]["ID"].ToString();
            Assert.Equal(new[] { "Ann", "Dan" }, Names(Filter("Region", OpType.Eq, north)));
        }

        [Fact]
        public void GuidValues()
        {
            Guid code = Guid.NewGuid();
            Call("Insert", Entity(Region, new { Name = "South", Code = code }));
            // The Guid is sent as its string form and must be converted back to match the stored
            // Code.
            Assert.Equal(new[] { "South" }, Call("QueryByCriteria", Plan(Region, Filter("Code", OpType.Eq, code.ToString())))["Entities"].Select(e => (string)e["Name"]));
        }
    }
}
