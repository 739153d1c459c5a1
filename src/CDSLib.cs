/*
 * Wraps one connection to a configuration data server and exposes user, skin file, call list,
 * active call and phonebook operations. Every constructor funnels into Init, which builds a single
 * LibManager over HTTPS; all facades and enumerators come from that manager. The admin, files and
 * phone client facades are created lazily by the first method that needs each one and are reused
 * until Dispose frees them together with the manager. User and phonebook enumerators are fetched
 * fresh on each call instead. Most service calls trace any exception and rethrow it unchanged, so
 * callers still see the original error.
 */
using System;
using System.Collections.Generic;
using SWConfigDataClientLib;
using SWConfigDataClientLib.Data;
using SWConfigDataClientLib.IpPbxEnums;
using SWConfigDataClientLib.Proxies.Admin;
using SWConfigDataClientLib.Proxies.Files;
using SWConfigDataClientLib.Proxies.PhoneClient;
using SWConfigDataClientLib.Proxies.UserPhoneBook;
using SWConfigDataClientLib.Proxies.Users;
using SWConfigDataClientLib.WSPhoneClientFacade;
using SWConfigDataSharedLib.Tracing;

namespace IpPbx.Samples.Shared
{
  public class CDSLib : IDisposable
  {
    private static STraceInfo log = new STraceInfo(new System.Diagnostics.TraceSwitch("CDSLib", "CDSlib", "2"), typeof(CDSLib), true);

    //Data
    private LibManager libManager;
    /// <summary>
    /// Shared by HasRole, TestConnection and the caller and redial list methods, whichever of them
    /// runs first creates it.
    /// </summary>
    private PhoneClientFacade phoneClientFacade;
    private AdminFacade adminFacade;
    private FilesFacade filesFacade;

    /// <summary>
    /// Blank names are reported as null, e.g. the parameterless constructor stores an empty string,
    /// so this returns null.
    /// </summary>
    public string UserName
    {
      get
      {
        return libManager != null && !string.IsNullOrWhiteSpace(libManager.Username) ? libManager.Username : null;
      }
    }

    public string ServerName
    {
      get
      {
        return libManager != null && !string.IsNullOrWhiteSpace(libManager.WSBaseUrl) ? libManager.WSBaseUrl : null;
      }
    }

    /// <summary>
    /// Init always sets Kerberos or UserNameAndPassword, so Anonymous is reported only when the
    /// manager is gone.
    /// </summary>
    public SProxyObject.AuthenticationMode AuthenticationMode
    {
      get
      {
        return libManager != null ? libManager.AuthenticationMode : SProxyObject.AuthenticationMode.Anonymous;
      }
    }

    public CDSLib()
      : this(string.Empty, string.Empty, string.Empty)
    {
    }

    /// <summary>
    /// No credentials are given, so Init selects Kerberos for this server.
    /// </summary>
    public CDSLib(string serverName)
      : this(string.Empty, string.Empty, serverName)
    {
    }

    /// <summary>
    /// Credentials without a server address target 127.0.0.1.
    /// </summary>
    public CDSLib(string userName, string password)
      : this(userName, password, string.Empty)
    {
    }

    public CDSLib(string userName, string password, string serverName)
    {
      this.Init(userName, password, serverName);
    }

    /// <summary>
    /// Builds the LibManager without contacting the server; connection problems surface only on the
    /// first service call.
    /// </summary>
    private void Init(string userName, string password, string serverAddress)
    {
      log.TraceInfo("Init", "()");

      if (string.IsNullOrWhiteSpace(serverAddress))
        serverAddress = "127.0.0.1";

      log.TraceInfo("Init", "ServerAddress: {0}", serverAddress);

      SProxyObject.AuthenticationMode authenticationMode = SProxyObject.AuthenticationMode.Kerberos;
      // Both values must be non-blank, e.g. a user name with an empty password still falls back to
      // Kerberos, yet the name is stored and returned by UserName.
      if (!string.IsNullOrWhiteSpace(userName) && !string.IsNullOrWhiteSpace(password))
        authenticationMode = SProxyObject.AuthenticationMode.UserNameAndPassword;

      log.TraceInfo("Init", "AuthenticationMode: {0}", authenticationMode);

      if (authenticationMode == SProxyObject.AuthenticationMode.UserNameAndPassword)
      {
        log.TraceInfo("Init", "Username: {0}", userName);
      }

      // The protocol is always HTTPS whatever address is passed.
      this.libManager = new LibManager()
                   {
                     BaseProtocol = SProxyObject.BaseProtocol.Https,
                     Username = userName,
                     Password = password,
                     WSBaseUrl = serverAddress,
                     AuthenticationMode = authenticationMode,
                   };

      log.TraceInfo("Init", "CDSLib initialisation completed");
    }

    public void Dispose()
    {
      this.Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Frees the facades before the manager they came from, and nulls each field so a second
    /// Dispose does nothing.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {

      if (disposing)
      {
        if (this.adminFacade != null)
        {
          this.adminFacade.FreeForReuse();
          this.adminFacade = null;
        }
        if (this.filesFacade != null)
        {
          this.filesFacade.FreeForReuse();
          this.filesFacade = null;
        }
        if (this.phoneClientFacade != null)
        {
          this.phoneClientFacade.FreeForReuse();
          this.phoneClientFacade = null;
        }
        if (this.libManager != null)
        {
          this.libManager.FreeForReuse();
          this.libManager = null;
        }
      }
    }

    /// <summary>
    /// This is an empty call, that allows testing architecture, if a connection
    /// to the server could be established.
    /// It allso validates if the App has at least a readonly access.
    /// </summary>
    public bool TestConnection()
    {
      log.TraceInfo("TestConnection", "()");

      // Any connection or authentication failure propagates as an exception from HasRole rather
      // than returning false.
      return HasRole(BuildInRoles.ReadOnly);
    }

    /// <summary>
    /// This will download a skin as a zip file from the server.
    /// The filename has to be provided by the GetSkins call.
    /// </summary>
    /// <param name="fileEntry">This value is returned from the GetSkins call.</param>
    public string GetFile(FileListEntry fileEntry)
    {
      // No try block here, so exceptions from the files facade reach the caller without being
      // traced.
      if (this.filesFacade == null)
      {
        this.filesFacade = this.libManager.GetFilesFacade();
      }

      return this.filesFacade.GetIpPbxFile(fileEntry);
    }

    public void AddSkin(string filename, string filePath)
    {
      if (this.filesFacade == null)
      {
        this.filesFacade = this.libManager.GetFilesFacade();
      }

      // The file is always stored with skin scope, the self service category and the en-GB
      // culture; the remaining literals are passed as fixed library options.
      this.filesFacade.AddIpPbxFile(filename, FileScope.Skin, PreDefinedFileCategory.SelfServiceMethod, 0, false, false, "Uploaded with CDS Client SDK FileDemo App", false, false, "en-GB", filePath, true);
    }

    /// <summary>
    /// This call returns a full list of all administrator created skins and also of all user speciffic skins.
    /// </summary>
    public FileListEntrySortableCollection GetSkins()
    {
      if (this.filesFacade == null)
      {
        this.filesFacade = this.libManager.GetFilesFacade();
      }

      //Get Skins List
      var skinsList = filesFacade.GetFileList("%", FileScope.Skin, PreDefinedFileCategory.SelfServiceMethod, 0, true).CreateSortableFilterCollection();

      //Get user files list
      var userFilesList = filesFacade.GetFileList("%", FileScope.UserFile, PreDefinedFileCategory.SelfServiceMethod, 0, true).CreateSortableFilterCollection();

      // A new collection is filled so both result sets can be returned as one sortable list.
      FileListEntrySortableCollection list = new FileListEntrySortableCollection();

      foreach (FileListEntry s in skinsList)
      {
        list.Add(s);
      }
      foreach (FileListEntry s in userFilesList)
      {
        list.Add(s);
      }

      return list;
    }

    /// <summary>
    /// Check, if logged in user has the given role.
    /// </summary>
    /// <param name="role">Role to check</param>
    /// <returns>true: Authenticated user has the given permission</returns>
    public bool HasRole(BuildInRoles role)
    {
      log.TraceInfo("HasRole", "Check for: {0}", role);

      // Creates the phone client facade on first use; later role checks and call list methods
      // reuse it.
      if (this.phoneClientFacade == null)
      {
        this.phoneClientFacade = this.libManager.GetPhoneClientFacade();
      }

      if (this.phoneClientFacade.HasRole(role))
      {
        log.TraceVerbose("HasRole", "Success");
        return true;
      }
      else
      {
        log.TraceVerbose("HasRole", "Failed");
        return false;
      }
    }

    /// <summary>
    /// Returns the UserAdminView.
    /// This object includes all users, even inactive one and also the users service on one object.
    /// </summary>
    public UserAdminView1EntrySortableCollection GetUserView(bool includeUserFileSize)
    {
      log.TraceInfo("GetUserView", "()");

      if (this.adminFacade == null)
      {
        this.adminFacade = this.libManager.GetAdminFacade();
      }

      try
      {
        // The user device map returned through the out parameter is discarded.
        UserDeviceSmallMap map;
        return adminFacade.GetUserAdminView1(includeUserFileSize, out map).CreateSortableFilterCollection();
      }
      catch (Exception ex)
      {
        log.TraceException(ex, true);
        throw;
      }
    }

    /// <summary>
    /// Reads all users from the CDS server.
    /// </summary>
    public UserEntrySortableCollection GetUsers()
    {
      log.TraceInfo("GetUsers", "()");
      // The % wildcard matches every user name.
      return this.GetUsers("%");
    }

    /// <summary>
    /// Reads users, that match the fiter criteria
    /// </summary>
    /// <param name="nameFilter">% Wildcard Filter of users, to read from server</param>
    /// <returns>List of found users</returns>
    public UserEntrySortableCollection GetUsers(string nameFilter)
    {
      log.TraceInfo("GetUsers", "Filter: {0}", nameFilter);

      // A fresh enumerator is taken on each call and freed in the finally block, even when the
      // query throws.
      UserEnum userEntryEnum = this.libManager.GetUserEnum();

      try
      {
        userEntryEnum.ExecuteNameFilter(nameFilter, new OrderByList());
        return userEntryEnum.PrimaryCollection.CreateSortableFilterCollection();
      }
      catch (Exception ex)
      {
        log.TraceException(ex, true);
        throw;
      }
      finally
      {
        if (userEntryEnum != null)
        {
          userEntryEnum.FreeForReuse();
        }
      }
    }

    /// <summary>
    /// EditUserComment is an exemple to edit a specific value on an user.
    /// </summary>
    public void EditUserCommentForAllUsers(string comment)
    {
      log.TraceInfo("EditUserCommentForAllUsers", "Comment: {0}", comment);

      UserEnum userEntryEnum = this.libManager.GetUserEnum();

      try
      {
        // Loads every user so that every entry can receive the same comment.
        userEntryEnum.ExecuteNameFilter("%", new OrderByList());

        foreach (UserEntry obj in userEntryEnum.PrimaryCollection)
        {
          obj.Comment = comment;
        }

        // All changed entries are written through one Update call on the enumerator, after the
        // loop has set every comment.
        userEntryEnum.Update();
      }
      catch (Exception ex)
      {
        log.TraceException(ex, true);
        throw;
      }
      finally
      {
        if (userEntryEnum != null)
        {
          userEntryEnum.FreeForReuse();
        }
      }
    }

    /// <summary>
    /// This examples will look for a single users and update the comment on it.
    /// </summary>
    /// <param name="username">Specifies the username, that should be used, for the previous search.</param>
    /// <param name="comment">Comment, that should be set.</param>
    public void EditUserCommentForOneUser(string username, string comment)
    {
      log.TraceInfo("EditUserCommentForAllUsers", "Username: {0} / New Comment: {1}", username, comment);

      UserEnum userEntryEnum = this.libManager.GetUserEnum();

      try
      {
        userEntryEnum.ExecuteNameFilter(username, new OrderByList());

        //Check if found 1 user.
        if (userEntryEnum.PrimaryCollection.Count == 0 || userEntryEnum.PrimaryCollection.Count > 1)
          throw new Exception("None or more than one user found. Process aborted.");

        foreach (UserEntry obj in userEntryEnum.PrimaryCollection)
        {
          obj.Comment = comment;
          // Each entry is saved on its own here, unlike the single enumerator Update used when
          // editing all users.
          obj.Update(true);
        }
      }
      catch (Exception ex)
      {
        log.TraceException(ex, true);
        throw;
      }
      finally
      {
        if (userEntryEnum != null)
        {
          userEntryEnum.FreeForReuse();
        }
      }
    }


    //PhoneClient Service

    public UserPhoneCallListEntrySortableCollection GetCallerList(int userId)
    {
      log.TraceInfo("GetCallerList", "({0})", userId);

      if (this.phoneClientFacade == null)
      {
        this.phoneClientFacade = this.libManager.GetPhoneClientFacade();
      }

      try
      {
        // The user id selects whose call list is read; the returned entries are wrapped in a
        // sortable collection.
        return phoneClientFacade.GetUserPhoneCallList(userId, false).CreateSortableFilterCollection();
      }
      catch (Exception ex)
      {
        log.TraceException(ex, true);
        throw;
      }
    }

    public bool ClearCallerList(int userId)
    {
      log.TraceInfo("ClearCallerList", "({0})", userId);

      if (this.phoneClientFacade == null)
      {
        this.phoneClientFacade = this.libManager.GetPhoneClientFacade();
      }

      try
      {
        // Deletes the stored calls for that user id only.
        phoneClientFacade.DeleteUserPhoneCalls(userId);
        // True is returned only when the delete succeeds; a failure throws, so false is never
        // returned.
        return true;
      }
      catch (Exception ex)
      {
        log.TraceException(ex, true);
        throw;
      }
    }

    public RedialItemEntrySortableCollection GetRedialList(int userId)
    {
      log.TraceInfo("GetRedialList", "({0})", userId);

      if (this.phoneClientFacade == null)
      {
        this.phoneClientFacade = this.libManager.GetPhoneClientFacade();
      }

      try
      {
        // Reads the redial items for that user id and wraps them in a sortable collection.
        return phoneClientFacade.GetRedialItems(userId).CreateSortableFilterCollection();
      }
      catch (Exception ex)
      {
        log.TraceException(ex, true);
        throw;
      }
    }

    public bool ClearRedialList(int userId)
    {
      log.TraceInfo("ClearRedialList", "({0})", userId);

      if (this.phoneClientFacade == null)
      {
        this.phoneClientFacade = this.libManager.GetPhoneClientFacade();
      }

      try
      {
        phoneClientFacade.DeleteRedialItems(userId);
        // As with ClearCallerList, the result is always true because any failure throws instead.
        return true;
      }
      catch (Exception ex)
      {
        log.TraceException(ex, true);
        throw;
      }
    }

    /// <summary>
    /// Returns a list off all ongoing calls.
    /// </summary>
    public ActiveCallEntrySortableCollection GetActiveCalls()
    {
      log.TraceInfo("GetActiveCalls", "()");

      if (this.adminFacade == null)
      {
        // Shares the admin facade with GetUserView, creating it if neither method has run yet.
        this.adminFacade = this.libManager.GetAdminFacade();
      }

      try
      {
        // Returns the server's active calls view as a sortable collection.
        return adminFacade.GetActiveCallsView().CreateSortableFilterCollection();
      }
      catch (Exception ex)
      {
        log.TraceException(ex, true);
        throw;
      }
    }

    /// <summary>
    /// Returns the phonebook for the system.
    /// </summary>
    public PBXPhoneBookPrimaryCollection GetPbxPhonebook()
    {
      log.TraceInfo("GetPbxPhonebook", "()");

      // A new phonebook enumerator is fetched on every call rather than stored in a field.
      var phonebookEnum = this.libManager.GetUserPhoneBookEnum();

      try
      {
        // The % wildcard selects all entries; the four flags are passed as fixed library options.
        return phonebookEnum.GetPBXPhoneBookEx("%", true, true, true, true);
      }
      catch (Exception ex)
      {
        log.TraceException(ex, true);
        throw;
      }
      finally
      {
      }
    }
  }
}
