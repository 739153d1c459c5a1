// Stand-in for the configuration data client library's facades, enumerators and entries: each
// works on the in-memory server stand-in it signed on to.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SWConfigDataClientLib.Data;
using SWConfigDataClientLib.IpPbxEnums;
using SWConfigDataClientLib.WSPhoneClientFacade;

namespace SWConfigDataClientLib.Proxies.Files
{
  public class FileListEntry
  {
    public string Name { get; set; }
    public FileScope Scope { get; set; }
    public PreDefinedFileCategory Category { get; set; }
    public int UserID { get; set; }
    public byte[] Content { get; set; }
  }

  public class FileListEntrySortableCollection : List<FileListEntry>
  {
  }

  public class FilesFacade : SProxyObject
  {
    public PrimaryCollection<FileListEntry, FileListEntrySortableCollection> GetFileList(string filter, FileScope scope, PreDefinedFileCategory category, int userId, bool includeAll)
    {
      return new PrimaryCollection<FileListEntry, FileListEntrySortableCollection>(
        Server.Files.Where(f => f.Scope == scope && f.Category == category && Server.Matches(f.Name, filter)));
    }

    public void AddIpPbxFile(string name, FileScope scope, PreDefinedFileCategory category, int userId, bool flag1, bool flag2, string description, bool flag3, bool flag4, string culture, string filePath, bool flag5)
    {
      Server.Files.RemoveAll(f => f.Name == name && f.Scope == scope);
      Server.Files.Add(new FileListEntry { Name = name, Scope = scope, Category = category, UserID = userId, Content = File.ReadAllBytes(filePath) });
    }

    /// <summary>
    /// Writes the file's bytes from the server into a new local file of the same name and
    /// returns its path.
    /// </summary>
    public string GetIpPbxFile(FileListEntry entry)
    {
      FileListEntry stored = Server.Files.Find(f => f.Name == entry.Name && f.Scope == entry.Scope)
        ?? throw new FileNotFoundException($"'{entry.Name}' is not on the server.");
      string path = Path.Combine(Directory.CreateTempSubdirectory().FullName, stored.Name);
      File.WriteAllBytes(path, stored.Content);
      return path;
    }
  }
}

namespace SWConfigDataClientLib.WSPhoneClientFacade
{
  public class UserPhoneCallListEntry
  {
    public int UserID { get; set; }
    public string Number { get; set; }
    public string Name { get; set; }
  }

  public class RedialItemEntry
  {
    public int UserID { get; set; }
    public string Number { get; set; }
  }

  public class UserPhoneCallListEntrySortableCollection : List<UserPhoneCallListEntry>
  {
  }

  public class RedialItemEntrySortableCollection : List<RedialItemEntry>
  {
  }
}

namespace SWConfigDataClientLib.Proxies.PhoneClient
{
  public class PhoneClientFacade : SProxyObject
  {
    public bool HasRole(BuildInRoles role)
    {
      return SignedOnUser.Roles.Contains(role);
    }

    public PrimaryCollection<UserPhoneCallListEntry, UserPhoneCallListEntrySortableCollection> GetUserPhoneCallList(int userId, bool flag)
    {
      return new PrimaryCollection<UserPhoneCallListEntry, UserPhoneCallListEntrySortableCollection>(Server.Calls.Where(c => c.UserID == userId));
    }

    public void DeleteUserPhoneCalls(int userId)
    {
      Server.Calls.RemoveAll(c => c.UserID == userId);
    }

    public PrimaryCollection<RedialItemEntry, RedialItemEntrySortableCollection> GetRedialItems(int userId)
    {
      return new PrimaryCollection<RedialItemEntry, RedialItemEntrySortableCollection>(Server.RedialItems.Where(r => r.UserID == userId));
    }

    public void DeleteRedialItems(int userId)
    {
      Server.RedialItems.RemoveAll(r => r.UserID == userId);
    }
  }
}

namespace SWConfigDataClientLib.Proxies.Admin
{
  public class UserAdminView1Entry
  {
    public int UserID { get; set; }
    public string Name { get; set; }
    public string Comment { get; set; }
    public long FileSize { get; set; }
  }

  public class ActiveCallEntry
  {
    public string Caller { get; set; }
    public string Called { get; set; }
  }

  public class UserDeviceSmallMap
  {
  }

  public class UserAdminView1EntrySortableCollection : List<UserAdminView1Entry>
  {
  }

  public class ActiveCallEntrySortableCollection : List<ActiveCallEntry>
  {
  }

  public class AdminFacade : SProxyObject
  {
    public PrimaryCollection<UserAdminView1Entry, UserAdminView1EntrySortableCollection> GetUserAdminView1(bool includeUserFileSize, out UserDeviceSmallMap map)
    {
      map = new UserDeviceSmallMap();
      return new PrimaryCollection<UserAdminView1Entry, UserAdminView1EntrySortableCollection>(Server.Users.Select(u => new UserAdminView1Entry
      {
        UserID = u.UserID,
        Name = u.Name,
        Comment = u.Comment,
        FileSize = includeUserFileSize ? Server.Files.Where(f => f.Scope == FileScope.UserFile && f.UserID == u.UserID).Sum(f => (long)f.Content.Length) : 0,
      }));
    }

    public PrimaryCollection<ActiveCallEntry, ActiveCallEntrySortableCollection> GetActiveCallsView()
    {
      return new PrimaryCollection<ActiveCallEntry, ActiveCallEntrySortableCollection>(Server.ActiveCalls);
    }
  }
}

namespace SWConfigDataClientLib.Proxies.Users
{
  public class UserEntry
  {
    internal Server Server;

    public int UserID { get; set; }
    public string Name { get; set; }
    public string Comment { get; set; }
    public string Password { get; set; }
    public List<BuildInRoles> Roles { get; set; } = new List<BuildInRoles>();

    /// <summary>
    /// Writes this entry's Comment back to the server.
    /// </summary>
    public void Update(bool flag)
    {
      Server.Users.Find(u => u.UserID == UserID).Comment = Comment;
    }
  }

  public class UserEntrySortableCollection : List<UserEntry>
  {
  }

  /// <summary>
  /// Holds copies of the server's users; nothing reaches the server before an update.
  /// </summary>
  public class UserEnum : SProxyObject
  {
    public PrimaryCollection<UserEntry, UserEntrySortableCollection> PrimaryCollection { get; private set; }

    public void ExecuteNameFilter(string filter, OrderByList orderBy)
    {
      PrimaryCollection = new PrimaryCollection<UserEntry, UserEntrySortableCollection>(Server.Users
        .Where(u => Server.Matches(u.Name, filter))
        .Select(u => new UserEntry { Server = Server, UserID = u.UserID, Name = u.Name, Comment = u.Comment, Password = u.Password, Roles = new List<BuildInRoles>(u.Roles) }));
    }

    public void Update()
    {
      PrimaryCollection.ForEach(u => u.Update(true));
    }
  }
}

namespace SWConfigDataClientLib.Proxies.UserPhoneBook
{
  public class PBXPhoneBookEntry
  {
    public string Name { get; set; }
    public string Number { get; set; }
  }

  public class PBXPhoneBookPrimaryCollection : List<PBXPhoneBookEntry>
  {
  }

  public class UserPhoneBookEnum : SProxyObject
  {
    public PBXPhoneBookPrimaryCollection GetPBXPhoneBookEx(string filter, bool flag1, bool flag2, bool flag3, bool flag4)
    {
      PBXPhoneBookPrimaryCollection phoneBook = new PBXPhoneBookPrimaryCollection();
      phoneBook.AddRange(Server.PhoneBook.Where(p => Server.Matches(p.Name, filter)));
      return phoneBook;
    }
  }
}
