using System;
using System.IO;
using System.Linq;
using IpPbx.Samples.Shared;
using SWConfigDataClientLib;
using SWConfigDataClientLib.IpPbxEnums;
using Xunit;

namespace IpPbx.Samples.Shared.Tests
{
  // Each test names its own server, so every test starts from a fresh copy of stubs/server.json.
  public class CDSLibTests
  {
    /// <summary>
    /// Builds a password-mode client whose password is the user name followed by -pw. The default
    /// user is alice.
    /// </summary>
    private static CDSLib Lib(string server, string user = "alice") => new CDSLib(user, user + "-pw", server);

    [Fact]
    public void ConstructorsChooseServerAndAuthenticationModeAndDisposeClearsThem()
    {
      var local = new CDSLib();
      Assert.Equal("127.0.0.1", local.ServerName);
      Assert.Null(local.UserName);
      Assert.Equal(SProxyObject.AuthenticationMode.Kerberos, local.AuthenticationMode);

      var withPassword = new CDSLib("alice", "alice-pw");
      Assert.Equal("127.0.0.1", withPassword.ServerName);
      Assert.Equal(SProxyObject.AuthenticationMode.UserNameAndPassword, withPassword.AuthenticationMode);

      // A password of only whitespace is expected to give Kerberos mode, while the given user name
      // and server are kept.
      var blankPassword = new CDSLib("alice", " ", "pbx");
      Assert.Equal("pbx", blankPassword.ServerName);
      Assert.Equal("alice", blankPassword.UserName);
      Assert.Equal(SProxyObject.AuthenticationMode.Kerberos, blankPassword.AuthenticationMode);

      // Dispose is called twice to check that a second call does not throw. Afterwards both names
      // are null and the mode is Anonymous.
      blankPassword.Dispose();
      blankPassword.Dispose();
      Assert.Null(blankPassword.ServerName);
      Assert.Null(blankPassword.UserName);
      Assert.Equal(SProxyObject.AuthenticationMode.Anonymous, blankPassword.AuthenticationMode);
    }

    [Fact]
    public void TestConnectionAndHasRoleAnswerForTheSignedOnUser()
    {
      Assert.True(Lib("roles").TestConnection());
      // bob is expected to fail the connection test and to lack the ReadOnly role, although later
      // tests sign on as bob to list users.
      Assert.False(Lib("roles", "bob").TestConnection());
      Assert.False(Lib("roles", "bob").HasRole(BuildInRoles.ReadOnly));
    }

    [Fact]
    public void GetSkinsListsSkinsBeforeUserFiles()
    {
      // Assert.Equal compares the sequences in order, so the skin has to come ahead of the user
      // file.
      Assert.Equal(new[] { "blue.zip", "greeting.wav" }, Lib("skins").GetSkins().Select(f => f.Name));
    }

    [Fact]
    public void AddSkinThenGetFileGivesBackTheUploadedBytes()
    {
      string upload = Path.GetTempFileName();
      File.WriteAllBytes(upload, new byte[] { 1, 2, 3 });
      var lib = Lib("upload");
      lib.AddSkin("red.zip", upload);
      var entry = lib.GetSkins().Single(f => f.Name == "red.zip");
      Assert.Equal(FileScope.Skin, entry.Scope);
      Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(lib.GetFile(entry)));
    }

    [Fact]
    public void GetUsersListsAllOrThoseMatchingTheFilter()
    {
      var lib = Lib("users");
      Assert.Equal(new[] { "alice", "anna", "bob" }, lib.GetUsers().Select(u => u.Name));
      // 'A%' is expected to match without regard to case, with % as any run of characters, so it
      // keeps alice and anna and drops bob.
      Assert.Equal(new[] { "alice", "anna" }, lib.GetUsers("A%").Select(u => u.Name));
    }

    [Fact]
    public void GetUserViewCountsUserFileBytesOnlyWhenAsked()
    {
      var lib = Lib("view");
      // Sizes follow user order. Only the first user has user files, 13 bytes in total, and with
      // false every size is 0.
      Assert.Equal(new long[] { 13, 0, 0 }, lib.GetUserView(true).Select(u => u.FileSize));
      Assert.Equal(new long[] { 0, 0, 0 }, lib.GetUserView(false).Select(u => u.FileSize));
    }

    [Fact]
    public void EditUserCommentForAllUsersReachesTheServer()
    {
      Lib("comments-all").EditUserCommentForAllUsers("moved");
      // The comments are read through bob on the same server name, so they must have been written
      // to the server, not only changed in alice's copies.
      Assert.All(Lib("comments-all", "bob").GetUsers(), u => Assert.Equal("moved", u.Comment));
    }

    [Fact]
    public void EditUserCommentForOneUserNeedsExactlyOneMatch()
    {
      var lib = Lib("comments-one");
      lib.EditUserCommentForOneUser("BOB", "night shift");
      // The upper-case BOB changed the third user's comment, so the name match ignores case.
      Assert.Equal(new[] { "Reception", "Sales", "night shift" }, Lib("comments-one", "bob").GetUsers().Select(u => u.Comment));
      // Assert.Throws needs exactly System.Exception, not a subclass. Both a name with no match
      // and a filter matching two users have to throw it.
      Assert.Throws<Exception>(() => lib.EditUserCommentForOneUser("nobody", "x"));
      Assert.Throws<Exception>(() => lib.EditUserCommentForOneUser("a%", "x"));
    }

    [Fact]
    public void ClearCallerListEmptiesTheCallerList()
    {
      var lib = Lib("calls");
      Assert.Equal(new[] { "Carol", "Dave" }, lib.GetCallerList(1).Select(c => c.Name));
      Assert.True(lib.ClearCallerList(1));
      Assert.Empty(lib.GetCallerList(1));
    }

    [Fact]
    public void ClearRedialListLeavesOtherUsersRedialLists()
    {
      var lib = Lib("redial");
      Assert.Equal("+41 44 100 20 30", Assert.Single(lib.GetRedialList(1)).Number);
      Assert.True(lib.ClearRedialList(1));
      Assert.Empty(lib.GetRedialList(1));
      // User 2's single redial entry has to survive clearing user 1.
      Assert.Single(lib.GetRedialList(2));
    }

    [Fact]
    public void GetActiveCallsListsOngoingCalls()
    {
      Assert.Equal("alice", Assert.Single(Lib("active").GetActiveCalls()).Called);
    }

    [Fact]
    public void GetPbxPhonebookListsEveryEntry()
    {
      Assert.Equal(new[] { "Help Desk", "Reception" }, Lib("phonebook").GetPbxPhonebook().Select(p => p.Name));
    }
  }
}
