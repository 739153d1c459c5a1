/*
 * Checks the connection, then walks every user and prints that user's caller list and redial list
 * beneath them. It finally prints the skins, the active calls and the PBX phonebook, all through
 * one CDSLib instance that is disposed when the using block ends.
 */
using System;
using IpPbx.Samples.Shared;

namespace IpPbx.Samples.Example
{
  /// <summary>
  /// Signs on with CDSLib and prints what the server holds; it changes nothing.
  /// </summary>
  public static class Program
  {
    public static int Main(string[] args)
    {
      if (args.Length < 2)
      {
        Console.Error.WriteLine("Usage: dotnet run --project example -- USER PASSWORD [SERVER]");
        // Exit code 2 marks wrong usage, while the 0 at the end marks a completed run.
        return 2;
      }

      // Without a third argument an empty server name is passed, not null.
      using (var cds = new CDSLib(args[0], args[1], args.Length > 2 ? args[2] : string.Empty))
      {
        Console.WriteLine("TestConnection: {0}", cds.TestConnection());

        foreach (var user in cds.GetUsers())
        {
          Console.WriteLine("User {0}: {1} ({2})", user.UserID, user.Name, user.Comment);
          foreach (var call in cds.GetCallerList(user.UserID))
            Console.WriteLine("  Call: {0} {1}", call.Number, call.Name);
          foreach (var redial in cds.GetRedialList(user.UserID))
            Console.WriteLine("  Redial: {0}", redial.Number);
        }

        foreach (var skin in cds.GetSkins())
          Console.WriteLine("Skin: {0} ({1})", skin.Name, skin.Scope);

        foreach (var activeCall in cds.GetActiveCalls())
          Console.WriteLine("Active call: {0} -> {1}", activeCall.Caller, activeCall.Called);

        foreach (var entry in cds.GetPbxPhonebook())
          Console.WriteLine("Phonebook: {0} {1}", entry.Name, entry.Number);
      }

      return 0;
    }
  }
}
