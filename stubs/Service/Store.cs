// Stand-in for the web service's data and methods: one data set held in memory, loaded from the
// seed file, read and changed by the methods the app's core posts to. Reply shapes are those of
// the core's *Table/*Response classes.
//
// Rules:
// - A posted "%" or an empty value matches anything; circle, group and status keys also take a
//   comma list of ids; owners and assignees are posted as GLOBALIDs ("000" + number).
// - Dates are "dd MMM yyyy"; a list's date range applies to the created date, or to the due date
//   when DateType is "1".
// - The role of an employee (NllIS_Read_RoleId) is the first of these that holds:
//     100 the employee is an administrator;
//     101 the employee is secretary of the circle in question;
//     103 a proposal is posted and the employee is its assignee;
//     104 a tension is posted and the employee owns it;
//     102 the employee is a member of the circle in question;
//     106 anyone else.
//   The circle in question is the posted circle, else the proposal's, else the tension's, else
//   any circle.
// - The role-based lookups give role 100, or an employee of "%", every circle; role 101 the
//   circles the employee is secretary of; any other role the circles the employee is secretary
//   or member of. Owners are the members of the circles so found.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Briletia.Service
{
    public class Employee
    {
        public string GlobalId { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Department { get; set; }
        public string Location { get; set; }
        public bool Admin { get; set; }
        public string FunctionalHead { get; set; }
        public string Name => FirstName + " " + LastName;
    }

    public class Item
    {
        public int Value { get; set; }
        public string Text { get; set; }
    }

    public class Circle
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int Group { get; set; }
        public string Secretary { get; set; }
        public List<string> Team { get; set; }
    }

    /// <summary>
    /// The seed gives dates as days from the service's start (negative: in the past).
    /// </summary>
    public abstract class Dated
    {
        public int? CreatedDays { get; set; }
        public int? DueDays { get; set; }
        public int? ClosedDays { get; set; }
        [JsonIgnore] public DateTime? Created { get; set; }
        [JsonIgnore] public DateTime? Due { get; set; }
        [JsonIgnore] public DateTime? Closed { get; set; }

        public void Place(DateTime today)
        {
            Created = today.AddDays(CreatedDays ?? 0);
            Due = DueDays.HasValue ? today.AddDays(DueDays.Value) : (DateTime?)null;
            Closed = ClosedDays.HasValue ? today.AddDays(ClosedDays.Value) : (DateTime?)null;
        }
    }

    public class Tension : Dated
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int Type { get; set; }
        public int Circle { get; set; }
        public string Owner { get; set; }
        public string CreatedBy { get; set; }
        public int Status { get; set; }
        public int Customer { get; set; }
        public int Product { get; set; }
        public string Quantity { get; set; }
        public int Uom { get; set; }
        public string Value { get; set; }
        public string Draft { get; set; }
        public string Number => "TEN-" + Id.ToString("D4");
    }

    public class Proposal : Dated
    {
        public int Id { get; set; }
        public int Tension { get; set; }
        public string Text { get; set; }
        public int Circle { get; set; }
        public string AssignedTo { get; set; }
        public string CreatedBy { get; set; }
        public int Status { get; set; }
        public string Quantity { get; set; }
        public int Uom { get; set; }
        public string Value { get; set; }
        public string Number => "PROP-" + Id.ToString("D4");
    }

    public class Remark : Dated
    {
        public int Tension { get; set; }
        public int Proposal { get; set; }
        public string Text { get; set; }
        public string By { get; set; }
    }

    public class Store
    {
        public List<Employee> Employees { get; set; }
        public List<Item> Groups { get; set; }
        public List<Circle> Circles { get; set; }
        public List<string> FunctionalHeads { get; set; }
        public List<Item> Customers { get; set; }
        public List<Item> Products { get; set; }
        public Dictionary<string, List<Item>> Library { get; set; }
        public List<Tension> Tensions { get; set; }
        public List<Proposal> Proposals { get; set; }
        public List<Remark> Remarks { get; set; }
        public List<Remark> Suggestions { get; set; }

        static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;
        const string DateFormat = "dd MMM yyyy";

        public static Store Load(string path)
        {
            var store = JsonSerializer.Deserialize<Store>(File.ReadAllText(path), new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
            var today = DateTime.Today;
            foreach (var dated in store.Tensions.Cast<Dated>().Concat(store.Proposals).Concat(store.Remarks).Concat(store.Suggestions))
                dated.Place(today);
            return store;
        }

        /// <summary>
        /// Runs one method; null when there is no such method.
        /// </summary>
        public string Call(string method, Dictionary<string, string> form)
        {
            Func<string, string> p = key => form.TryGetValue(key, out var v) ? v : null;
            lock (this)
            {
                switch (method)
                {
                    case "NllIS_UserLogin": return Login(p("UserName"), p("Password"), p("LoginType"));
                    case "NllIS_Read_RoleId": return Table(new[] { new { Results = Role(p("EmployeeGlobalId"), p("CircleId"), p("TensionId"), p("ProposalId")) } });
                    case "NllIS_SecrateriesList": return Table(Circles.Select(c => c.Secretary).Distinct().Select(Person));
                    case "NLLIS_Read_CirclesGroup_BasedOnRole":
                    case "NLLIS_Read_CirclesGroup_BasedOnRole_Version1":
                        return Table(Groups.Where(g => CirclesFor(p("RoleId"), p("GlobalId")).Any(c => c.Group == g.Value)));
                    case "NLLIS_Read_Circles_BasedOnRole":
                    case "NLLIS_Read_Circles_BasedOnRole_Version1":
                        return Table(FindCircles(p).Select(c => new { Value = c.Id, Text = c.Name, GId = c.Group, GName = GroupName(c.Group) }));
                    case "NLLIS_Read_Team_BasedOnRole":
                        var team = FindCircles(p).SelectMany(c => c.Team).ToList();
                        return Table(Employees.Where(e => team.Contains(e.GlobalId)).Select(e => Person(e.GlobalId)));
                    case "NllIS_FunctionalHead": return Table(FunctionalHeads.Select(Person));
                    case "GetCustomers": return Table(Customers);
                    case "GetProducts": return Table(Products);
                    case "GetLibrary": return Table(Library[p("Keys")]);
                    case "GetAllTensionMasterData":
                    case "GetAllTensionForReports": return Table(FindTensions(p).Select(TensionRow));
                    case "getTensionDetailsByTenId": return TensionDetails(int.Parse(p("TensionId")));
                    case "InsertNewTension": return InsertTension(p);
                    case "UpdateTensionStatus": return UpdateTension(p);
                    case "GetAllProposalMasterData":
                    case "GetAllProposalForReports": return Table(FindProposals(p).Select(ProposalRow));
                    case "getProposalDetailsByProposalId": return ProposalDetails(int.Parse(p("ProposalId")));
                    case "NLLIS_Insert_ProposalDetails": return InsertProposal(p);
                    case "UpdateProposalDetails": return UpdateProposal(p);
                    case "GetAllProposalRemarksByProposalIdAndTenId":
                        return Table(Remarks.Where(r => r.Tension == Int(p("TensionId")) && r.Proposal == Int(p("ProposalId")))
                            .Select(r => new { Remarks = r.Text, CreatedBy = NameOf(r.By), CreatedDate = Show(r.Created) }));
                    case "Nll_InsertProposalRemarks":
                        Remarks.Add(new Remark { Tension = Int(p("TensionId")), Proposal = Int(p("ProposalId")), Text = p("ProposalRemarks"), By = p("CreatedBy"), Created = DateTime.Today });
                        return Results("1");
                    case "NLL_Read_SuggestionsOrFeedBack":
                        return Table(Suggestions.AsEnumerable().Reverse().Select(s => new { Suggestions = s.Text, By = NameOf(s.By), Date = Show(s.Created) }));
                    case "NLLIS_Insert_SuggestionsOrFeedBack":
                        Suggestions.Add(new Remark { Text = p("Suggestion"), By = p("CreatedBy"), Created = DateTime.Today });
                        return Results("1");
                    case "NllIs_TesnionStatics":
                        return Statistics(FindTensions(p, owner: p("CircleTeam")).Select(t => (t.Status, t.Quantity, t.Value)));
                    case "NllIs_ProposalStatics":
                        return Statistics(FindProposals(p).Select(r => (r.Status, r.Quantity, r.Value)));
                    case "NllIs_TesnionStatics_BasedOnCircles":
                        return PerCircle(FindTensions(p, owner: "%").Select(t => (t.Circle, t.Status, t.Quantity, t.Value)));
                    case "NllIs_Proposals_Circle_Secrateries_Data":
                        return PerCircle(FindProposals(p).Select(r => (r.Circle, r.Status, r.Quantity, r.Value)));
                    case "NllIs_Tensions_Memberwise_Data":
                        return PerPerson(FindTensions(p, owner: "%").Select(t => (t.Owner, t.Status, t.Quantity, t.Value)), p("FunctionalHead"));
                    case "NllIs_Proposals_ResponsiblePersonWise_Data":
                        return PerPerson(FindProposals(p).Select(r => (r.AssignedTo, r.Status, r.Quantity, r.Value)), p("FunctionalHead"));
                    default: return null;
                }
            }
        }

        static string Json(object value) => JsonSerializer.Serialize(value);
        static string Table(object rows) => Json(new { Table = rows });
        static string Results(string results) => Json(new { Results = results });

        static bool Any(string posted) => string.IsNullOrEmpty(posted) || posted == "%";
        static bool InList(string posted, int id) => Any(posted) || posted.Split(',').Select(s => s.Trim()).Contains(id.ToString(Invariant));
        static bool Same(string posted, string globalId) => Any(posted) || posted == globalId;
        static int Int(string posted) => int.TryParse(posted, out var value) ? value : 0;
        static string Show(DateTime? date) => date?.ToString(DateFormat, Invariant) ?? "";
        static decimal Dec(string text) => decimal.TryParse(text, NumberStyles.Number, Invariant, out var value) ? value : 0;
        static string Sum(IEnumerable<string> values) => values.Sum(Dec).ToString(Invariant);

        static DateTime? Date(string posted)
        {
            return DateTime.TryParseExact(posted, DateFormat, Invariant, DateTimeStyles.None, out var date) ? date : (DateTime?)null;
        }

        static bool InRange(Func<string, string> p, Dated row)
        {
            var date = p("DateType") == "1" ? row.Due : row.Created;
            var from = Date(p("FromDate"));
            var to = Date(p("ToDate"));
            return (from == null || date >= from) && (to == null || date <= to);
        }

        static bool Found(string posted, params string[] texts)
        {
            return Any(posted) || texts.Any(t => t != null && t.IndexOf(posted, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        Employee Emp(string globalId) => Employees.FirstOrDefault(e => e.GlobalId == globalId);
        string NameOf(string globalId) => Emp(globalId)?.Name ?? "";
        object Person(string globalId) => new { Value = Int(globalId), Text = NameOf(globalId) };
        string GroupName(int id) => Groups.FirstOrDefault(g => g.Value == id)?.Text ?? "";
        string ItemText(List<Item> items, int id) => items.FirstOrDefault(i => i.Value == id)?.Text ?? "";
        Circle CircleOf(int id) => Circles.FirstOrDefault(c => c.Id == id);
        string StatusText(int id) => ItemText(Library["TensionStatus"], id);
        string UomText(int id) => ItemText(Library["UOM"], id);

        string Login(string userName, string password, string loginType)
        {
            var employee = Employees.FirstOrDefault(e => (loginType == "GLOBALID" ? e.GlobalId : e.UserName) == userName && e.Password == password);
            var users = employee == null ? new object[0] : new object[]
            {
                new
                {
                    USER_ID = Int(employee.GlobalId), USER_NAME = employee.UserName, FIRST_NAME = employee.FirstName, LAST_NAME = employee.LastName,
                    DEPARTMENT = employee.Department, LOCATION_TEXT = employee.Location, GLOBALID = employee.GlobalId
                }
            };
            return Json(new { Table = users, Table1 = new object[0] });
        }

        string Role(string globalId, string circleId, string tensionId, string proposalId)
        {
            var employee = Emp(globalId);
            if (employee != null && employee.Admin)
                return "100";
            var proposal = Proposals.FirstOrDefault(r => r.Id == Int(proposalId));
            var tension = Tensions.FirstOrDefault(t => t.Id == Int(tensionId));
            var circleNumber = Int(circleId) != 0 ? Int(circleId) : proposal?.Circle ?? tension?.Circle ?? 0;
            var circles = circleNumber == 0 ? Circles : Circles.Where(c => c.Id == circleNumber).ToList();
            if (circles.Any(c => c.Secretary == globalId))
                return "101";
            if (proposal != null && proposal.AssignedTo == globalId)
                return "103";
            if (tension != null && tension.Owner == globalId)
                return "104";
            if (circles.Any(c => c.Team.Contains(globalId)))
                return "102";
            return "106";
        }

        IEnumerable<Circle> CirclesFor(string roleId, string employee)
        {
            if (roleId == "100" || Any(employee))
                return Circles;
            if (roleId == "101")
                return Circles.Where(c => c.Secretary == employee);
            return Circles.Where(c => c.Secretary == employee || c.Team.Contains(employee));
        }

        IEnumerable<Circle> FindCircles(Func<string, string> p)
        {
            return CirclesFor(p("RoleId"), p("EmployeeGlobalId")).Where(c => InList(p("CircleID"), c.Id) && InList(p("CircleGid"), c.Group));
        }

        IEnumerable<Tension> FindTensions(Func<string, string> p, string owner = null)
        {
            return Tensions.Where(t => InList(p("TensionId"), t.Id) && InList(p("CircleId"), t.Circle)
                    && InList(p("CircleGroupId"), CircleOf(t.Circle).Group) && Same(owner ?? p("TensionOwner"), t.Owner)
                    && InList(p("FinalStatus"), t.Status) && InList(p("Customer"), t.Customer) && InList(p("Product"), t.Product)
                    && InRange(p, t) && Found(p("Search"), t.Number, t.Name))
                .OrderByDescending(t => t.Id);
        }

        object TensionRow(Tension t)
        {
            return new
            {
                TenId = t.Id, TenNo = t.Number, TenName = t.Name, CircleID = t.Circle, Circle = CircleOf(t.Circle).Name, Owner = NameOf(t.Owner),
                DraftProposal = t.Draft, DueDate = Show(t.Due), FinalStatusDate = Show(t.Closed), StatusId = t.Status, Status = StatusText(t.Status),
                Customer = ItemText(Customers, t.Customer), Product = ItemText(Products, t.Product), t.Quantity, UOM = UomText(t.Uom), t.Value
            };
        }

        string TensionDetails(int id)
        {
            var t = Tensions.First(x => x.Id == id);
            var row = new
            {
                TenId = t.Id, Group = CircleOf(t.Circle).Group, TensionNumber = t.Number, TensionName = t.Name, Circle = t.Circle, TensionOwner = t.Owner,
                t.Quantity, UOM = t.Uom == 0 ? "" : t.Uom.ToString(Invariant), StatusId = t.Status, t.Value, t.Customer, t.Product,
                DraftProposal = t.Draft, TensionDuedate = Show(t.Due), ActualClosureDate = Show(t.Closed), Status = StatusText(t.Status)
            };
            return Json(new { Table = new[] { row }, Table1 = Proposals.Where(r => r.Tension == id).Select(ProposalRow) });
        }

        string InsertTension(Func<string, string> p)
        {
            var circle = CircleOf(Int(p("CircleId"))) ?? throw new InvalidOperationException("no such circle");
            var tension = new Tension
            {
                Id = Tensions.Max(t => t.Id) + 1, Type = Int(p("TensionType")), Name = p("TensionName"), Circle = circle.Id,
                Owner = p("TensionOwner"), CreatedBy = p("CreatedBy"), Created = DateTime.Today, Due = Date(p("TensionDueDate")), Status = 1
            };
            Fill(tension, p);
            Tensions.Add(tension);
            return Results(tension.Number);
        }

        string UpdateTension(Func<string, string> p)
        {
            var tension = Tensions.First(t => t.Id == Int(p("TensionId")));
            var status = Int(p("FinalStatus"));
            if ((status == 3 || status == 4) && tension.Status != status)
                tension.Closed = DateTime.Today;
            tension.Status = status == 0 ? tension.Status : status;
            tension.Name = p("TensionName");
            tension.Circle = CircleOf(Int(p("CircleId")))?.Id ?? tension.Circle;
            tension.Owner = p("TensionOwner") == "0" ? tension.Owner : p("TensionOwner");
            tension.Due = Date(p("TensionDueDate")) ?? tension.Due;
            Fill(tension, p);
            return Results("1");
        }

        static void Fill(Tension tension, Func<string, string> p)
        {
            tension.Quantity = p("Quantity");
            tension.Uom = Int(p("UOM"));
            tension.Value = p("Value");
            tension.Customer = Int(p("Customer"));
            tension.Product = Int(p("Product"));
            tension.Draft = p("TensionDraftProposal");
        }

        IEnumerable<Proposal> FindProposals(Func<string, string> p)
        {
            return Proposals.Where(r => InList(p("CircleName") ?? p("CircleId"), r.Circle)
                    && InList(p("CircleGroupId") ?? p("GroupName"), CircleOf(r.Circle).Group)
                    && Same(p("TensionOwner") ?? p("AssignedTo"), r.AssignedTo) && InList(p("ProposalStatus"), r.Status)
                    && InRange(p, r) && Found(p("Search"), r.Number, r.Text) && Found(p("TensionName"), Tensions.First(t => t.Id == r.Tension).Name))
                .OrderByDescending(r => r.Id);
        }

        object ProposalRow(Proposal r)
        {
            var tension = Tensions.First(t => t.Id == r.Tension);
            return new
            {
                ProposalId = r.Id, TenId = r.Tension, TenNo = tension.Number, TenName = tension.Name, Owner = NameOf(tension.Owner),
                ProposalNo = r.Number, Circle = CircleOf(r.Circle).Name, AssignTo = NameOf(r.AssignedTo), Proposal = r.Text,
                ProposalStatusId = r.Status, r.Quantity, UOM = UomText(r.Uom), r.Value, LoggedOn = Show(r.Created),
                ProposalDueDate = Show(r.Due), ProposalStatusDate = Show(r.Closed), ProposalStatus = StatusText(r.Status)
            };
        }

        string ProposalDetails(int id)
        {
            var r = Proposals.First(x => x.Id == id);
            var t = Tensions.First(x => x.Id == r.Tension);
            var tension = new
            {
                TenId = t.Id, TensionNumber = t.Number, TensionName = t.Name, Owner = NameOf(t.Owner), Customer = ItemText(Customers, t.Customer),
                Product = ItemText(Products, t.Product), t.Quantity, UOM = t.Uom.ToString(Invariant), t.Value, DraftProposal = t.Draft,
                TensionCircle = CircleOf(t.Circle).Name, TensionDuedate = Show(t.Due), TensionStatus = StatusText(t.Status),
                CircleGroup = GroupName(CircleOf(t.Circle).Group), TensionActualClosureDate = Show(t.Closed)
            };
            var proposal = new
            {
                ProposalNo = r.Number, Proposal = r.Text, r.Quantity, UOM = r.Uom.ToString(Invariant), r.Value, CircleGid = CircleOf(r.Circle).Group,
                ProposalCircle = CircleOf(r.Circle).Name, ProposalAssignTo = r.AssignedTo, ProposalDueDate = Show(r.Due),
                ProposalStatus = r.Status, ProposalStatusDate = Show(r.Closed)
            };
            return Json(new { Table = new[] { tension }, Table1 = new[] { proposal } });
        }

        string InsertProposal(Func<string, string> p)
        {
            var tension = Tensions.First(t => t.Id == Int(p("TensionId")));
            var proposal = new Proposal
            {
                Id = Proposals.Max(r => r.Id) + 1, Tension = tension.Id, Circle = CircleOf(Int(p("CircleName")))?.Id ?? tension.Circle,
                CreatedBy = p("CreatedBy"), Created = DateTime.Today, Status = Int(p("ProposalStatus"))
            };
            FillProposal(proposal, p);
            Proposals.Add(proposal);
            return Results(proposal.Number);
        }

        string UpdateProposal(Func<string, string> p)
        {
            var proposal = Proposals.First(r => r.Id == Int(p("ProposalId")));
            var status = Int(p("ProposalStatus"));
            if (status != 0 && status != proposal.Status)
            {
                proposal.Status = status;
                proposal.Closed = DateTime.Today;
            }
            proposal.Circle = CircleOf(Int(p("CircleId")))?.Id ?? proposal.Circle;
            FillProposal(proposal, p);
            Remarks.Add(new Remark { Tension = proposal.Tension, Proposal = proposal.Id, Text = p("ProposalRemarks"), By = p("UpdatedBy"), Created = DateTime.Today });
            return "1";
        }

        static void FillProposal(Proposal proposal, Func<string, string> p)
        {
            proposal.Text = p("SuggestedProposal");
            proposal.AssignedTo = p("AssignedTo") == "0" ? proposal.AssignedTo : p("AssignedTo");
            proposal.Quantity = p("Quantity");
            proposal.Uom = Int(p("UOM"));
            proposal.Value = p("Value");
            proposal.Due = Date(p("ProposalDuedate")) ?? proposal.Due;
        }

        string Statistics(IEnumerable<(int Status, string Quantity, string Value)> rows)
        {
            var list = rows.ToList();
            return Table(Library["TensionStatus"].Select(s => new
            {
                StatusId = s.Value, Status = s.Text,
                count = list.Count(r => r.Status == s.Value).ToString(Invariant),
                Qty = Sum(list.Where(r => r.Status == s.Value).Select(r => r.Quantity)),
                Value = Sum(list.Where(r => r.Status == s.Value).Select(r => r.Value))
            }));
        }

        /// <summary>
        /// The figures of statuses 1 to 4 (Not Due, Due, Done, Dropped) under their column names.
        /// </summary>
        static Dictionary<string, object> Figures<T>(List<T> rows, Func<T, int> status, Func<T, string> quantity, Func<T, string> value, string[] counts, string[] quantities, string[] values)
        {
            var figures = new Dictionary<string, object> { ["Total"] = rows.Count };
            for (var s = 1; s <= 4; s++)
            {
                var of = rows.Where(r => status(r) == s).ToList();
                figures[counts[s - 1]] = of.Count;
                figures[quantities[s - 1]] = of.Sum(r => Dec(quantity(r)));
                figures[values[s - 1]] = of.Sum(r => Dec(value(r)));
            }
            return figures;
        }

        string PerCircle(IEnumerable<(int Circle, int Status, string Quantity, string Value)> rows)
        {
            return Table(rows.GroupBy(r => r.Circle).OrderBy(g => g.Key).Select(g =>
            {
                var circle = CircleOf(g.Key);
                var row = Figures(g.ToList(), r => r.Status, r => r.Quantity, r => r.Value,
                    new[] { "NotDue", "Due", "Done", "Dropped" }, new[] { "Qty..", "Qty", "Qty.", "Qty..." }, new[] { "Value..", "Value", "Value.", "Value..." });
                row["CirId"] = circle.Id;
                row["Circle"] = circle.Name;
                row["Secratery"] = NameOf(circle.Secretary);
                return row;
            }));
        }

        string PerPerson(IEnumerable<(string Person, int Status, string Quantity, string Value)> rows, string functionalHead)
        {
            return Table(rows.GroupBy(r => r.Person).Where(g => Same(functionalHead, Emp(g.Key)?.FunctionalHead)).OrderBy(g => g.Key).Select(g =>
            {
                var row = Figures(g.ToList(), r => r.Status, r => r.Quantity, r => r.Value,
                    new[] { "NotDue", "Due", "Done", "Dropped" }, new[] { "NotDueQty", "DueQty", "DoneQty", "DroppedQty" }, new[] { "NotDueValue", "DueValue", "DoneValue", "DroppedValue" });
                row["FunctionalHead"] = NameOf(Emp(g.Key)?.FunctionalHead);
                row["Globalid"] = g.Key;
                row["Name"] = NameOf(g.Key);
                return row;
            }));
        }
    }
}
