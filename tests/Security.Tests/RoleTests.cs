/*
 * Tests the role objects: privilege groups, staff, librarians, institutions, classes, students,
 * teachers and the RolesManager lookups, each saved to and reread from the database. A constructor
 * given ID 0 makes a new object that Save or Update inserts. A constructor given an existing ID
 * loads that row, and an ID with no row leaves ID at 0 or sets ErrorInfo. Several tests check what
 * happens to dependent rows on delete: group members move to a default group, librarians lose
 * their staff, and child institutions go with their parent.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Xml;
using CalvaZa.Common;
using CalvaZa.Role;
using Microsoft.VisualBasic;
using Xunit;

namespace Security.Tests
{
	public class PrivilegeGroupTests
	{
		static PrivilegeGroup NewGroup()
		{
			Site.Start();
			// The title is made unique, so repeated runs can add groups without clashing.
			PrivilegeGroup group = new PrivilegeGroup(0) { Title = Site.Unique("组"), FileboxSize = 10, Description = "d" };
			Assert.True(group.Save());
			return group;
		}

		[Fact]
		public void GroupsAreSavedAndTakeAndReleaseMembers()
		{
			Site.Start();
			PrivilegeGroup admin = new PrivilegeGroup(1);
			Assert.Equal("超级管理员", admin.Title);
			Assert.True(admin.BuiltIn);
			PrivilegeGroup group = NewGroup();
			// Groups 1 to 4 already exist, so a group saved here always gets a higher ID.
			Assert.True(group.ID > 4);
			group.Description = "d2";
			Assert.True(group.Save());
			Assert.Equal("d2", new PrivilegeGroup(group.ID).Description);

			User user = Site.NewUser();
			Assert.True(group.AddUser(user));
			DataTable users = group.GetUsersTable();
			Assert.Equal(1, users.Rows.Count);
			Assert.Equal(user.UserID, (int)users.Rows[0]["ID"]);
			// Imported users live in their own table and are linked to a group only through the
			// PrivilegeGroup column.
			Site.Exec("INSERT INTO Role_User_Imported(userID,userName,PrivilegeGroup) VALUES(7,'imp',@g)", new SqlParameter("@g", group.ID));
			Assert.Single(group.GetImportedUsersTable().Rows);
			Assert.True(group.RemoveUser(user));
			// Removing a member does not clear the group. It puts the user back in group 3.
			Assert.Equal(3, new User(user.UserID, "").PrivilegeGroup);
		}

		[Fact]
		public void BuiltInGroupIsKeptAndDeletingAnotherMovesItsMembers()
		{
			Site.Start();
			PrivilegeGroup builtIn = new PrivilegeGroup(3);
			// Group 3 is built in, so the delete is refused with an error and the group remains.
			Assert.False(builtIn.Delete());
			Assert.Equal(SysInfos.Error_PrivilegeGroup_DeteleBuiltInGroup, builtIn.ErrorInfo);
			Assert.True(RolesManager.HasPrivilegeGroup(3));

			PrivilegeGroup group = NewGroup();
			User plain = Site.NewUser(), reader = Site.NewUser(), librarian = Site.NewUser();
			// ReaderID and LibrarianID are set before AddUser saves the members. The group each
			// member returns to depends on them.
			reader.ReaderID = Site.Unique("R");
			librarian.LibrarianID = 99;
			foreach (User member in new[] { plain, reader, librarian }) Assert.True(group.AddUser(member));
			Site.Exec("INSERT INTO Role_User_Imported(userID,userName,PrivilegeGroup) VALUES(8,'imp',@g)", new SqlParameter("@g", group.ID));

			// Deleting the group sends a plain member to 3, a member with a ReaderID to 2 and one
			// with a LibrarianID to 1. Imported rows go to 3.
			Assert.True(group.Delete());
			Assert.False(RolesManager.HasPrivilegeGroup(group.ID));
			Assert.Equal(3, new User(plain.UserID, "").PrivilegeGroup);
			Assert.Equal(2, new User(reader.UserID, "").PrivilegeGroup);
			Assert.Equal(1, new User(librarian.UserID, "").PrivilegeGroup);
			Assert.Equal(3, Site.Scalar("SELECT PrivilegeGroup FROM Role_User_Imported WHERE userID=8"));
		}
	}

	public class StaffAndLibrarianTests
	{
		internal static Staff NewStaff()
		{
			Site.Start();
			Staff staff = new Staff(0, "") { StaffName = Site.Unique("部"), Principal = "负责人", ContactInfo = "电话", Service = "S1" };
			Assert.True(staff.Save(""));
			return staff;
		}

		/// <summary>A librarian row as the site's administration adds it; the class has no setter for UserID.</summary>
		internal static int NewLibrarianRow(User user, int staffID)
		{
			// Reads back the largest ID, which is the row just inserted as long as no other insert
			// comes in between.
			Site.Exec("INSERT INTO Role_Librarian(UserID,StaffID) VALUES(@u,@s)", new SqlParameter("@u", user.UserID), new SqlParameter("@s", staffID));
			return Convert.ToInt32(Site.Scalar("SELECT MAX(ID) FROM Role_Librarian"));
		}

		[Fact]
		public void StaffIsSavedLoadedAndDeletedTakingItFromItsLibrarians()
		{
			Staff staff = NewStaff();
			Staff loaded = new Staff(staff.ID, "");
			Assert.Equal(staff.StaffName, loaded.StaffName);
			Assert.Equal("负责人", loaded.Principal);
			loaded.ContactInfo = "新电话";
			Assert.True(loaded.Save(""));
			Assert.Equal("新电话", new Staff(staff.ID, "").ContactInfo);
			int librarian = NewLibrarianRow(Site.NewUser(), staff.ID);

			Assert.True(staff.Delete(""));
			// Deleting a staff resets the StaffID of its librarians to 0 instead of deleting them.
			Assert.Equal(0, new Librarian(librarian, "").StaffID);
			Assert.Equal(SysInfos.Error_Staff_NotExist, new Staff(staff.ID, "").ErrorInfo);
			// A dead connection gives some error, and it is a different one from
			// Error_Staff_NotExist.
			Assert.NotEqual("", new Staff(staff.ID, Site.Dead).ErrorInfo);
		}

		[Fact]
		public void LibrarianIsLoadedAndSavedWithItsUserStaffAndLevel()
		{
			Staff staff = NewStaff();
			User owner = Site.NewUser();
			int id = NewLibrarianRow(owner, staff.ID);
			Librarian librarian = new Librarian(id, "");
			Assert.Equal(owner.Account, librarian.User.Account);
			Assert.Equal(staff.StaffName, librarian.Staff.StaffName);
			// A new librarian row has a level titled "馆员". After Level is set to 2, the title
			// reads back as "部门负责人".
			Assert.Equal("馆员", librarian.LevelTitle);

			// Group 1 may save any librarian, so this user needs no LibrarianID.
			User admin = new User(0, "") { PrivilegeGroup = 1 };
			librarian.Level = 2;
			librarian.Profession = "图书情报";
			librarian.Photo = new byte[] { 1, 2, 3 };
			Assert.True(librarian.Save(admin, ""));
			Librarian reread = new Librarian(id, "");
			Assert.Equal("部门负责人", reread.LevelTitle);
			Assert.Equal("图书情报", reread.Profession);
			Assert.Equal(new byte[] { 1, 2, 3 }, reread.Photo);
			Assert.Equal("馆员帐号不存在", new Librarian(id + 1000, "").ErrorInfo);
		}

		[Fact]
		public void OnlyGroupOneOrTheLibrariansOwnUserSavesOrDeletes()
		{
			Staff staff = NewStaff();
			User owner = Site.NewUser();
			int id = NewLibrarianRow(owner, staff.ID);
			Librarian librarian = new Librarian(id, "");
			User stranger = Site.NewUser();
			// A user outside group 1 whose LibrarianID differs is refused for both save and
			// delete, and each refusal has its own error.
			Assert.False(librarian.Save(stranger, ""));
			Assert.Equal(SysInfos.Error_Librarian_UpdateDenied, librarian.ErrorInfo);
			Assert.False(librarian.Delete(stranger, ""));
			Assert.Equal(SysInfos.Error_Librarian_DeleteDenied, librarian.ErrorInfo);

			owner.LibrarianID = id;
			// The owner is allowed to save, but a StaffID of 0 is still rejected as invalid.
			librarian.StaffID = 0;
			Assert.False(librarian.Save(owner, ""));
			Assert.Equal(SysInfos.Error_Librarian_InvalidStaffID, librarian.ErrorInfo);
			librarian.StaffID = staff.ID;
			Assert.True(librarian.Save(owner, ""));
			Assert.True(librarian.Delete(owner, ""));
			Assert.Equal(0, new Librarian(id, "").ID);
		}
	}

	public class InstitutionTests
	{
		static Institution Add(int parentID, int index)
		{
			Institution unit = new Institution(0, "") { Title = Site.Unique("院"), ParentID = parentID, NodeIndex = index, Intro = "简介" };
			// Update inserts the unit when its ID is 0, so this both creates the unit and gives it
			// its ID.
			Assert.True(unit.Update(""));
			return unit;
		}

		static int IndexOf(Institution unit)
		{
			return new Institution(unit.ID, "").NodeIndex;
		}

		[Fact]
		public void UnitsAreSavedMovedAndDeletedWithTheirSubtree()
		{
			Site.Start();
			Institution root = Add(0, 1);
			Institution a = Add(root.ID, 1), b = Add(root.ID, 2), c = Add(root.ID, 3);
			Institution leaf = Add(a.ID, 1);
			Institution loaded = new Institution(root.ID, "");
			Assert.Equal(root.Title, loaded.Title);
			Assert.Equal(3, loaded.ChildItems);
			loaded.Principal = "院长";
			Assert.True(loaded.Update(""));
			Assert.Equal("院长", new Institution(root.ID, "").Principal);

			// The starting order is a=1, b=2, c=3. Moving b up swaps it with a, giving b=1 and
			// a=2. Moving a down then gives b=1, c=2, a=3.
			Assert.True(new Institution(b.ID, "").MoveUp(""));
			Assert.Equal(1, IndexOf(b));
			Assert.Equal(2, IndexOf(a));
			Assert.True(new Institution(a.ID, "").MoveDown(""));
			Assert.Equal(3, IndexOf(a));
			Assert.Equal(2, IndexOf(c));
			Assert.True(RolesManager.GetInstitutions().Contains(root.Title));
			// Deleting the first closes the gap, so the new first can move past the one after it.
			Assert.True(new Institution(b.ID, "").Delete(""));
			Assert.True(new Institution(c.ID, "").MoveDown(""));
			Assert.Equal(1, IndexOf(a));
			Assert.Equal(2, IndexOf(c));

			// A unit that is gone deletes nothing: not the top-level units, nor their order.
			Assert.True(new Institution(leaf.ID + 100000, "").Delete(""));
			Assert.Equal(1, IndexOf(root));
			// Deleting the root also removes a, b, c and the leaf below a.
			Assert.True(new Institution(root.ID, "").Delete(""));
			foreach (Institution unit in new[] { root, a, b, c, leaf }) Assert.False(RolesManager.HasInstitution(unit.ID));
		}

		[Fact]
		public void TheFirstDoesNotMoveUpNorTheLastDown()
		{
			Site.Start();
			Institution root = Add(0, 1);
			Institution first = Add(root.ID, 1), last = Add(root.ID, 2);
			// Both calls report success but leave the indexes unchanged.
			Assert.True(new Institution(first.ID, "").MoveUp(""));
			Assert.True(new Institution(last.ID, "").MoveDown(""));
			Assert.Equal(1, IndexOf(first));
			Assert.Equal(2, IndexOf(last));
		}
	}

	public class ClassStudentTeacherTests
	{
		static ClassList NewClass()
		{
			Site.Start();
			ClassList cls = new ClassList(0, "") { Title = Site.Unique("班"), EducateSystem = "四年", OpenDegree = 1, InitDate = new DateTime(2020, 9, 1) };
			// Save inserts the class when its ID is 0. InitDate is checked after rereading to show
			// the date is stored as given.
			Assert.True(cls.Save(""));
			return cls;
		}

		[Fact]
		public void ClassIsSavedLoadedAndDeleted()
		{
			ClassList cls = NewClass();
			Assert.True(cls.ID > 0);
			ClassList loaded = new ClassList(cls.ID, "");
			Assert.Equal(cls.Title, loaded.Title);
			Assert.Equal(new DateTime(2020, 9, 1), loaded.InitDate);
			loaded.Principal = "班主任";
			Assert.True(loaded.Save(""));
			Assert.Equal("班主任", new ClassList(cls.ID, "").Principal);
			Assert.True(loaded.Delete(""));
			Assert.Equal(0, new ClassList(cls.ID, "").ID);
		}

		[Fact]
		public void StudentNeedsAUserAndAClassAndGetsAPin()
		{
			ClassList cls = NewClass();
			User user = Site.NewUser();
			Student student = new Student(0, "") { Name = "学生", ClassID = cls.ID };
			// With no UserID the save fails first, before ClassID is checked. A ClassID of 0 gives
			// the institution error.
			Assert.False(student.Save(""));
			Assert.Equal(SysInfos.Error_Student_InvalidUserID, student.ErrorInfo);
			student.UserID = user.UserID;
			student.ClassID = 0;
			Assert.False(student.Save(""));
			Assert.Equal(SysInfos.Error_Student_InvalidInstitutionID, student.ErrorInfo);
			student.ClassID = cls.ID;
			Assert.True(student.Save(""));
			// PIN is read as an object here. It must be six upper-case hex digits, while the
			// teacher PIN below is checked as lower case.
			Assert.Matches("^[0-9A-F]{6}$", (string)student.PIN);

			Student loaded = new Student(student.ID, "");
			Assert.Equal(student.PIN, loaded.PIN);
			loaded.StudentNumber = "2020001";
			Assert.True(loaded.Save(""));
			Assert.Equal("2020001", new Student(student.ID, "").StudentNumber);
			Assert.True(loaded.Delete(""));
			Assert.Equal(0, new Student(student.ID, "").ID);
		}

		[Fact]
		public void TeacherNeedsAUserAndAnInstitutionAndGetsAPin()
		{
			Site.Start();
			Institution unit = new Institution(0, "") { Title = Site.Unique("系") };
			Assert.True(unit.Update(""));
			User user = Site.NewUser();
			Teacher teacher = new Teacher(0, "") { Name = "老师", InstitutionID = unit.ID };
			Assert.False(teacher.Save(""));
			Assert.Equal(SysInfos.Error_Techer_InvalidUserID, teacher.ErrorInfo);
			teacher.UserID = user.UserID;
			teacher.InstitutionID = 0;
			Assert.False(teacher.Save(""));
			Assert.Equal(SysInfos.Error_Teacher_InvalidInstitutionID, teacher.ErrorInfo);
			teacher.InstitutionID = unit.ID;
			Assert.True(teacher.Save(""));
			Assert.Matches("^[0-9a-f]{6}$", teacher.PIN);

			Teacher loaded = new Teacher(teacher.ID, "");
			Assert.Equal(teacher.PIN, loaded.PIN);
			loaded.TechTitle = "教授";
			Assert.True(loaded.Save(""));
			Assert.Equal("教授", new Teacher(teacher.ID, "").TechTitle);
			Assert.True(loaded.Delete(""));
			Assert.Equal(0, new Teacher(teacher.ID, "").ID);
		}
	}

	public class RolesManagerTests
	{
		[Fact]
		public void ListsAndLookupsReadTheRoleTables()
		{
			Staff staff = StaffAndLibrarianTests.NewStaff();
			User user = Site.NewUser();
			Collection groups = RolesManager.GetPrivilegeGroups();
			// The collection is keyed by group ID as text and holds PrivilegeGroup objects.
			Assert.True(groups.Contains("1") && groups.Contains("4"));
			Assert.Equal("访客", ((PrivilegeGroup)groups["4"]).Title);
			Assert.True(RolesManager.GetStaffs().Contains(staff.StaffName));
			Assert.True(RolesManager.HasStaff(staff.ID));
			Assert.False(RolesManager.HasStaff(staff.ID + 1000));
			Assert.False(RolesManager.HasPrivilegeGroup(9999));
			Assert.True(RolesManager.HasUser(user.Account));
			// The account lookup ignores case.
			Assert.True(RolesManager.HasUser(user.Account.ToUpperInvariant()));
			Assert.False(RolesManager.HasUser(Site.Unique("none")));
			// Two units of one title fail the list, and each failure gives its connection back.
			string title = Site.Unique("同名");
			// The two units share one title, which makes the title-keyed list fail and return
			// null.
			Site.Exec("INSERT INTO Role_Institution(ParentID,Title) VALUES(-1,@t),(-1,@t)", new SqlParameter("@t", title));
			Site.WithSetting("ConnectionString", Site.SmallPool(Site.Db), () =>
			{
				for (int i = 0; i < 4; i++) Assert.Null(RolesManager.GetInstitutions());
				Assert.True(RolesManager.HasStaff(staff.ID));
			});
			Site.Exec("DELETE FROM Role_Institution WHERE Title=@t", new SqlParameter("@t", title));
		}

		[Fact]
		public void DepartmentTreeNestsChildrenUnderTheirParents()
		{
			Site.Start();
			Site.Exec("INSERT INTO Department(ParentID,Name,Memo) VALUES(0,'总馆','m')");
			// Each insert is followed by reading the largest ID, which gives the new department's
			// ID for building the expected XPath.
			int parent = Convert.ToInt32(Site.Scalar("SELECT MAX(ID) FROM Department"));
			Site.Exec("INSERT INTO Department(ParentID,Name,Memo) VALUES(@p,'分馆','')", new SqlParameter("@p", parent));
			int child = Convert.ToInt32(Site.Scalar("SELECT MAX(ID) FROM Department"));
			XmlDocument tree = RolesManager.GetDepartmentTreeInXml();
			// The child must appear as a Department element inside its parent's element, not
			// beside it.
			XmlNode node = tree.SelectSingleNode("/Departments/Department[@ID='" + parent + "']/Department[@ID='" + child + "']");
			Assert.NotNull(node);
			Assert.Equal("分馆", node.Attributes["Name"].Value);
		}
	}
}
