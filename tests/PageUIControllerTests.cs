/*
 * Exercises page-controller actions through Gateway.Call, reading results as the JSON Data a
 * client receives. Each test first empties its entity store with Clear, then builds its own data.
 * The actions covered are paged and capped criteria queries, and single and list CRUD. The tests
 * also check tree codes and levels through insert, update, move and delete, plus parent-child
 * lookups, sibling navigation in a plan's sort order, dictionary output and two page hooks.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using VALRELIO.Runtime.WebUI.Query;
using Xunit;
using static VALRELIO.Runtime.WebUI.Tests.Gateway;

namespace VALRELIO.Runtime.WebUI.Tests
{
    public class PageUIControllerTests
    {
        private static long Insert(string name, int age)
        {
            // Returns the new key; the JSON number is cast to long.
            return (long)Call("Insert", Entity(Customer, new { Name = name, Age = age }));
        }

        private static string[] Names(JToken entities)
        {
            // Keeps result order, which the assertions depend on.
            return entities.Select(e => (string)e["Name"]).ToArray();
        }

        [Fact]
        public void QueryByCriteria_FiltersSortsAndPages()
        {
            Clear(Customer);
            Insert("Ann", 20);
            Insert("Bea", 31);
            Insert("Cid", 42);
            Insert("Dan", 53);
            // Trace: Age > 25 leaves Bea 31, Cid 42 and Dan 53, sorted descending as Dan, Cid,
            // Bea. With Size 2 and Index 1, the second page holds only Bea, while TotalCount still
            // counts all 3 matches.
            QueryPlan plan = Plan(Customer, Filter("Age", OpType.Gt, "25"));
            plan.Orders.Add(new QueryOrder { PropertyName = "Age", IsDesc = true });
            plan.Size = 2;
            plan.Index = 1;

            JToken page = Call("QueryByCriteria", plan);

            Assert.Equal(3, (int)page["TotalCount"]);
            Assert.Equal(new[] { "Bea" }, Names(page["Entities"]));

            // With Size 0 and MaxResultCount 2, the first two of the sorted matches come back:
            // Dan, Cid.
            plan.Size = 0;
            plan.MaxResultCount = 2;
            Assert.Equal(new[] { "Dan", "Cid" }, Names(Call("QueryByCriteria", plan)["Entities"]));
        }

        [Fact]
        public void EntityCrudAndListCalls()
        {
            Clear(Customer);
            long id = Insert("Eve", 25);
            // FindByKey's result has no "$type", so it is tagged before being sent back to Update.
            JObject eve = (JObject)Call("FindByKey", id, Customer);
            eve["$type"] = Customer;
            eve["Age"] = 26;
            Call("Update", eve);
            Assert.Equal(26, (int)Call("FindFullEntityByKey", id, Customer, new[] { "Region" })["Age"]);
            eve["Name"] = "Eva";
            Call("SaveChanges", eve);
            Assert.Equal("Eva", (string)Call("FindByKey", id, Customer)["Name"]);

            // DeleteByKey returns the deleted count: 1, then 0 on a repeat. A missing key makes
            // FindByKey return JSON null.
            Assert.Equal(1, (int)Call("DeleteByKey", id, Customer));
            Assert.Equal(JTokenType.Null, Call("FindByKey", id, Customer).Type);
            Assert.Equal(0, (int)Call("DeleteByKey", id, Customer));

            // The created entity is tagged and inserted. Its ID is then set from the returned key,
            // so the list update and delete hit the stored row.
            JObject created = (JObject)Call("CreateEntity", Customer);
            created["$type"] = Customer;
            created["Name"] = "Fay";
            string[] keys = Call("InsertEntityList", new JArray(created)).ToObject<string[]>();
            created["ID"] = long.Parse(keys[0]);
            created["Age"] = 60;
            Call("UpdateEntityList", new JArray(created));
            Assert.Equal(60, (int)Call("FindByKey", long.Parse(keys[0]), Customer)["Age"]);
            Call("DeleteEntityList", new JArray(created));
            Assert.Empty(Call("QueryByCriteria", Plan(Customer))["Entities"]);
        }

        [Fact]
        public void TreeCalls_KeepFullCodesAndLevels()
        {
            Clear(Department);
            // Trace: root gets code 01 at level 1, Sales under it becomes 0102 at level 2, and
            // North becomes 010203 at level 3. Other is inserted plainly, with no parent.
            long root = (long)Call("InsertTreeEntity", "01", 0, "Head office", 1, Department);
            long sales = (long)Call("InsertTreeEntity", "02", root, "Sales", 1, Department);
            long north = (long)Call("InsertTreeEntity", "03", sales, "North", 1, Department);
            long other = (long)Call("InsertEntity", Entity(Department, new { Code = "09", Name = "Other" }));

            // Observed: from full code 01 with 1 the result is the node and its child Sales; with
            // 3 from 0102 (below) it is the node and North.
            JToken tree = Call("QueryTree", Department, 1, "01");
            Assert.Equal(new[] { "Head office", "Sales" }, Names(tree));
            Assert.Equal("0102", (string)tree[1]["FullCode"]);
            Assert.Equal(2, (int)tree[1]["Level"]);
            // Other, which has no parent, is listed beside the tree root.
            Assert.Equal(new[] { "Head office", "Other" }, Names(Call("QueryFromRoot", 1, Plan(Department))));
            // The filter sits in an And brace group; under 0102 only North's name contains "or".
            Assert.Equal(new[] { "North" }, Names(Call("QueryNodeByFilter", "0102", 3,
                Plan(Department, Brace("And"), Filter("Name", OpType.Lk, "or"), BraceEnd()))));

            // A rename that keeps Code 02 leaves the full codes unchanged.
            Call("Update", Entity(Department, new { ID = sales, Code = "02", PID = root, Name = "Sales and Marketing", OrderNo = 1 }));
            Assert.Equal(new[] { "0102", "010203" }, Call("QueryTree", Department, 3, "0102").Select(n => (string)n["FullCode"]));
            // Changing Code from 02 to 05 rewrites the descendants' full codes as well: North
            // becomes 010503.
            Call("SaveChanges", Entity(Department, new { ID = sales, Code = "05", PID = root, Name = "Sales", OrderNo = 1 }));
            Assert.Equal("010503", (string)Call("FindByKey", north, Department)["FullCode"]);

            // Moving root under its own descendant is refused, and root keeps PID 0.
            Assert.False((bool)Call("MoveNode", root, north, 0L, Department));
            Assert.Equal(0L, (long)Call("FindByKey", root, Department)["PID"]);
            // Sales moves under Other (09): North becomes 090503 and stays at level 3.
            Assert.True((bool)Call("MoveNode", sales, other, 0L, Department));
            JObject moved = (JObject)Call("FindByKey", north, Department);
            Assert.Equal("090503", (string)moved["FullCode"]);
            Assert.Equal(3, (int)moved["Level"]);

            // Deleting node 09 removes 3 rows: Other, Sales and North. Root then deletes alone.
            Assert.Equal(3, (int)Call("DeleteNode", "09", Department));
            Assert.Equal(1, (int)Call("DeleteEntity", root, Department));
            Assert.Empty(Call("QueryFromRoot", 9, Plan(Department)));
        }

        [Fact]
        public void ParentChildCalls()
        {
            Clear(Department);
            long root = (long)Call("InsertTreeEntity", "01", 0, "Root", 1, Department);
            long child = (long)Call("InsertTreeEntity", "02", root, "Child", 1, Department);
            Call("InsertTreeEntity", "03", child, "Grandchild", 1, Department);
            // Second child has order number 2, so it lists after Child.
            Call("InsertTreeEntity", "04", root, "Second child", 2, Department);

            // Direct children only; Grandchild is excluded.
            Assert.Equal(new[] { "Child", "Second child" }, Names(Call("GetEntitiesByPid", Department, "PID", root.ToString())));
            // Observed: unlike GetEntitiesByPid, the parent row itself comes first.
            Assert.Equal(new[] { "Root", "Child", "Second child" }, Names(Call("GetDataByPid", Department, "PID", "ID", root.ToString())));
            Assert.Equal(new[] { "Second child" }, Names(Call("QueryEntitiesByFilter", Department, "PID", root.ToString(),
                Plan(Department, Brace("And"), Filter("Name", OpType.Llk, "Second"), BraceEnd()))));

            // Deletes the rows whose PID equals Child's key, which is just Grandchild; Child
            // itself stays.
            Assert.Equal(1, (int)Call("DeleteEntitiesById", child.ToString(), Department, "PID"));
            Assert.Equal(new[] { "Root", "Second child" }, Names(Call("QueryByCriteria", Plan(Department))["Entities"]));
        }

        [Fact]
        public void SiblingNavigation_FollowsTheCriteriaOrder()
        {
            Clear(Customer);
            // Inserted out of age order, so that navigation has to follow the plan's ascending Age
            // sort: Young 10, Middle 40, Old 70.
            long old = Insert("Old", 70);
            long young = Insert("Young", 10);
            long middle = Insert("Middle", 40);
            QueryPlan plan = Plan(Customer);
            plan.Orders.Add(new QueryOrder { PropertyName = "Age" });

            Assert.Equal("Young", (string)Call("GetPreviousEntity", middle, Customer, plan)["Name"]);
            Assert.Equal(young, (long)Call("GetPreviousID", middle, Customer, plan));
            Assert.Equal("Old", (string)Call("GetNextEntity", middle, Customer, plan)["Name"]);
            Assert.Equal(old, (long)Call("GetNextID", middle, Customer, plan));
            Assert.Equal("Young", (string)Call("GetFirstEntity", Customer, plan)["Name"]);
            Assert.Equal("Old", (string)Call("GetLastEntity", Customer, plan)["Name"]);

            // no sibling: the ID calls give the key back, the entity calls null
            Assert.Equal(JTokenType.Null, Call("GetNextEntity", old, Customer, plan).Type);
            // At the ends of the order, the ID calls return the key they were given.
            Assert.Equal(old, (long)Call("GetNextID", old, Customer, plan));
            Assert.Equal(young, (long)Call("GetPreviousID", young, Customer, plan));
        }

        [Fact]
        public void Dictionaries_FromTheDataFileLeavingOutUnknownIds()
        {
            // The cast passes the string array as one argument instead of spreading it over
            // params. The unknown id is dropped, and the repeated "Gender" appears once.
            Assert.Equal("[{'dictid':'Gender','dictData':[{id:'M',text:'Male',leaf:true,cls:'file'},{id:'F',text:'Female',leaf:true,cls:'file'}]},"
                + "{'dictid':'Area','dictData':[{id:'CN',text:'China',children:[{id:'CN-BJ',text:'Beijing',leaf:true,cls:'file'},{id:'CN-SH',text:'Shanghai',leaf:true,cls:'file'},{id:'CN-XA',text:'Xi\\u0027an',leaf:true,cls:'file'}]}]}]",
                (string)Call("GetDictionaries", (object)new[] { "Gender", "NoSuchDictionary", "Area", "Gender" }));
            // An empty id list gives an empty string, not "[]".
            Assert.Equal("", (string)Call("GetDictionaries", (object)new string[0]));
        }

        [Fact]
        public void PageHooks_AsWritten()
        {
            Assert.Empty(Call("GetPageAuthList", "comp", "page", "state"));
            // Same cast: the nested array is one argument.
            Assert.Equal(JTokenType.Null, Call("MatchLookupField", (object)new[] { new[] { "a" } }).Type);
        }
    }
}
