// Stand-in for the configuration data client library: LibManager signs on to an in-memory
// stand-in of the phone system's configuration server, fed from a JSON file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using SWConfigDataClientLib.Data;
using SWConfigDataClientLib.IpPbxEnums;
using SWConfigDataClientLib.Proxies.Admin;
using SWConfigDataClientLib.Proxies.Files;
using SWConfigDataClientLib.Proxies.PhoneClient;
using SWConfigDataClientLib.Proxies.UserPhoneBook;
using SWConfigDataClientLib.Proxies.Users;
using SWConfigDataClientLib.WSPhoneClientFacade;

namespace SWConfigDataClientLib
{
  /// <summary>
  /// Base of the objects that LibManager hands out: each holds the server it signed on to and
  /// the signed-on user.
  /// </summary>
  public abstract class SProxyObject
  {
    public enum AuthenticationMode { Anonymous, Kerberos, UserNameAndPassword }

    public enum BaseProtocol { Https }

    internal Server Server;
    internal UserEntry SignedOnUser;

    public void FreeForReuse()
    {
      Server = null;
      SignedOnUser = null;
    }
  }

  public class LibManager
  {
    public SProxyObject.BaseProtocol BaseProtocol { get; set; }
    public string Username { get; set; }
    public string Password { get; set; }
    public string WSBaseUrl { get; set; }
    public SProxyObject.AuthenticationMode AuthenticationMode { get; set; }

    public FilesFacade GetFilesFacade() => SignOn(new FilesFacade());
    public PhoneClientFacade GetPhoneClientFacade() => SignOn(new PhoneClientFacade());
    public AdminFacade GetAdminFacade() => SignOn(new AdminFacade());
    public UserEnum GetUserEnum() => SignOn(new UserEnum());
    public UserPhoneBookEnum GetUserPhoneBookEnum() => SignOn(new UserPhoneBookEnum());

    public void FreeForReuse()
    {
      Username = Password = WSBaseUrl = null;
    }

    private T SignOn<T>(T proxy) where T : SProxyObject
    {
      Server server = Server.At(WSBaseUrl);
      bool kerberos = AuthenticationMode == SProxyObject.AuthenticationMode.Kerberos;
      string name = kerberos ? Environment.UserName : Username;
      proxy.SignedOnUser = server.Users.Find(u => string.Equals(u.Name, name, StringComparison.OrdinalIgnoreCase)
        && (kerberos || AuthenticationMode == SProxyObject.AuthenticationMode.UserNameAndPassword && u.Password == Password));
      if (proxy.SignedOnUser == null)
        throw new UnauthorizedAccessException($"Sign-on of '{name}' ({AuthenticationMode}) to {WSBaseUrl} refused.");
      proxy.Server = server;
      return proxy;
    }
  }
}

namespace SWConfigDataClientLib.IpPbxEnums
{
  public enum BuildInRoles { ReadOnly }

  public enum FileScope { Skin, UserFile }

  public enum PreDefinedFileCategory { SelfServiceMethod }
}

namespace SWConfigDataClientLib.Data
{
  public class OrderByList
  {
  }

  /// <summary>
  /// A collection as the server sends it; its sortable copy is of the type TSortable.
  /// </summary>
  public class PrimaryCollection<T, TSortable> : List<T> where TSortable : List<T>, new()
  {
    public PrimaryCollection(IEnumerable<T> entries) : base(entries)
    {
    }

    public TSortable CreateSortableFilterCollection()
    {
      TSortable sortable = new TSortable();
      sortable.AddRange(this);
      return sortable;
    }
  }

  /// <summary>
  /// The in-memory server stand-in: one for each server address, loaded on first use from the
  /// JSON file that CDS_SERVER_DATA names, else from server.json beside the build output.
  /// </summary>
  internal class Server
  {
    private static readonly Dictionary<string, Server> servers = new Dictionary<string, Server>();

    public List<UserEntry> Users { get; set; } = new List<UserEntry>();
    public List<FileListEntry> Files { get; set; } = new List<FileListEntry>();
    public List<UserPhoneCallListEntry> Calls { get; set; } = new List<UserPhoneCallListEntry>();
    public List<RedialItemEntry> RedialItems { get; set; } = new List<RedialItemEntry>();
    public List<ActiveCallEntry> ActiveCalls { get; set; } = new List<ActiveCallEntry>();
    public List<PBXPhoneBookEntry> PhoneBook { get; set; } = new List<PBXPhoneBookEntry>();

    public static Server At(string address)
    {
      lock (servers)
      {
        if (!servers.TryGetValue(address, out Server server))
        {
          string path = Environment.GetEnvironmentVariable("CDS_SERVER_DATA");
          if (string.IsNullOrEmpty(path))
            path = Path.Combine(AppContext.BaseDirectory, "server.json");
          var options = new JsonSerializerOptions { Converters = { new JsonStringEnumConverter() } };
          servers[address] = server = JsonSerializer.Deserialize<Server>(File.ReadAllText(path), options);
        }
        return server;
      }
    }

    /// <summary>
    /// Whether name matches filter, where % stands for any run of characters, case-insensitive.
    /// </summary>
    public static bool Matches(string name, string filter)
    {
      return Regex.IsMatch(name, "^" + Regex.Escape(filter).Replace("%", ".*") + "$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
    }
  }
}
