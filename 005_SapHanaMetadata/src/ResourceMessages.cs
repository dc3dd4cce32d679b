/*
 * Holds a table of message texts keyed by their English wording, plus a way to render exceptions
 * as text. Localize swaps a message for its table entry only when the language equals
 * MessageFormatter.K; in every other case the input comes back unchanged. DescribeException walks
 * an exception and its chain of inner exceptions, writing each message and stack trace. The static
 * constructor builds the single shared instance.
 */
using System;

using SapHana.Metadata;

namespace SapHana.Metadata
{
  internal class ResourceMessages : ErrorFactoryBase
  {
    /// <summary>
    /// Created once in the static constructor before any member is first used. The constructor is
    /// protected, so any other instance can only come from a subclass.
    /// </summary>
    public static ResourceMessages Instance;
    /// <summary>
    /// Maps the text callers pass in to the text Localize returns. Keys must match exactly,
    /// including punctuation and placeholders.
    /// </summary>
    private IndexMap<string, string> messages;

    static ResourceMessages()
    {
      ResourceMessages.Instance = new ResourceMessages();
    }

    protected ResourceMessages()
    {
      this.messages = new IndexMap<string, string>();
      // In most entries the key and value are the same string, so localizing them changes nothing;
      // only entries where the two differ have a visible effect.
      this.messages.v("Cannot read bytes from the stream.", "Cannot read bytes from the stream.");
      this.messages.v("Cannot write bytes to the stream.", "Cannot write bytes to the stream.");
      // Here the value words the message differently from the key, so Localize returns the value
      // text when the language matches.
      this.messages.v("The request operation timed out.", "The request operation is timeout.");
      this.messages.v("This operation is not supported.", "The operation is not supported.");
      this.messages.v("This query is not supported: '{0}'", "This query is not supported: '{0}'");
      this.messages.v("The {0} protocol is not supported in this version of {1}.", "The {0} protocol is not supported in this version of {1}.");
      this.messages.v("The remoting server can't write to the log file at '{0}'. Error: {1}.", "The remoting server can't write to the log file at '{0}'. Error: {1}.");
      this.messages.v("The connection string cannot be empty.", "The connection string cannot be empty.");
      this.messages.v("The database [{0}] connection string is {1}.", "The database [{0}] connection string is {1}.");
      this.messages.v("Connection test successful.", "Test connection successful.");
      this.messages.v("{0} running on port {1}.", "{0} remoting server starts.");
      this.messages.v("{0} remoting server is starting.", "{0} remoting server is starting.");
      this.messages.v("Local port: {0}.", "Local port: {0}.");
      this.messages.v("Error: {0}", "Error: {0}");
      this.messages.v("The remoting daemon cannot be started.", "The remoting daemon could not be started.");
      this.messages.v("Display this help and exit.", "Display this help and exit.");
      // The option descriptions from here on mention defaults such as port 3306 and 25
      // connections. These strings only state those numbers and do not enforce them.
      this.messages.v("The database that clients will use to connect. If multiple databases are specified in the config file, connections are allowed to only the database specified on the command line.", "The database that clients will use to connect. If multiple databases are specified in the config file, connections are allowed to only the database specified on the command line.");
      this.messages.v("The user allowed to connect. Use a configuration file to configure multiple users. If a user is specified on the command line, then only that user is given access.", "The user allowed to connect. Use a configuration file to configure multiple users. If a user is specified on the command line, then only that user is given access.");
      this.messages.v("The password for the user specified with the user option. If both user and password are set on the command line, the users section in the config file is ignored.", "The password for the user specified with the user option. If both user and password are set on the command line, the users section in the config file is ignored.");
      this.messages.v("The connection string used to connect to the data source being surfaced.  If no connection string is specified on the command line, the connection string is read from the config file.", "The connection string used to connect to the data source being surfaced.  If no connection string is specified on the command line, the connection string is read from the config file.");
      this.messages.v("The port number to use to listen for TCP/IP connections. The default is 3306.", "The port number to use to listen for TCP/IP connections. The default is 3306.");
      this.messages.v("The maximum number of allowed TCP/IP connections. The default value is 25 connections.", "The maximum number of allowed TCP/IP connections. The default value is 25 connections.");
      this.messages.v("The session timeout time in seconds. The default is 20.", "The session timeout time in seconds. The default is 20.");
      this.messages.v("The path of the configuration file for the daemon.", "The path of configuration file for the daemon.");
      this.messages.v("The protocol used for remoting. The options are MYSQL or TDS. The default value is MYSQL.", "The protocol used for remoting. The options are: MYSQL or TDS. The default value is MYSQL.");
      this.messages.v("The path of the logfile.", "The path of the logfile.");
      this.messages.v("The verbosity of the log. The options are 1 (errors only) or 2 (informational). The default is 1.", "The verbosity of the log. The options are 1 (errors only), 2 (informational). The default is 1.");
      this.messages.v("The database to test the connection with. If this property is not specified, the default database is used.", "The database to test the connection with. If this property is not specified, the default database is used.");
      this.messages.v("Displays the NodeId of this machine.", "Displays the NodeId of this machine.");
      this.messages.v("Displays the version of the driver.", "Displays the version of the driver.");
      this.messages.v("Installs the license on this machine. This option will prompt you for the type of license and other details.", "Installs the license on this machine. This option will prompt you for the type of license and other details.");
      this.messages.v("Install remoting service.", "Install remoting service.");
      this.messages.v("Uninstall remoting service.", "Uninstall remoting service.");
      this.messages.v("Incoming connection request from {0}:{1}.", "Incoming connection request from: {0}:{1}.");
      this.messages.v("User {0} connected from {1}:{2}.", "User {0} connected from {0}:{1}.");
      this.messages.v("The query failed: '{0}'.", "The query fails, the reason is '{0}'.");
      this.messages.v("The {0} was successful: {1} affected results ({2} ms).", "The {0} was successful: {1} affected results ({2} ms).");
      this.messages.v("The {0} failed: {1}. Error: {2}.", "The {0} failed: {1}. Error: {2}.");
      this.messages.v("The DSN '{0}' does not exist.", "The DSN '{0}' does not exist.");
      this.messages.v("The database '{0}' doesn't exist.", "The database '{0}' doesn't exist.");
      this.messages.v("Invalid operation.", "Invalid operation.");
      this.messages.v("Selected database '{0}'.", "Selected database '{0}'.");
      this.messages.v("Access denied for user '{0}'@'{1}'. {2}", "\u30E6\u30FC\u30B6\u30FC'{0}'@'{1}'.{2}\u306B\u5BFE\u3057\u3066\u3001\u30A2\u30AF\u30BB\u30B9\u304C\u5374\u4E0B\u3055\u308C\u307E\u3057\u305F\u3002");
      this.messages.v("The user {0} does not have the permission for {1}", "The user {0} does not have the permission for {1}");
      this.messages.v("The '{0}' value for parameter {1} in function '{2}' is invalid.", "The '{0}' value for parameter {1} in function '{2}' is invalid.");
      this.messages.v("The Query on multiple databases is not supported.", "The Query on multiple databases is not supported.");
      // The entries from here on are templates with numbered placeholders for timing and count
      // values, filled by whatever arguments the caller supplies.
      this.messages.v("Enqueue {0},ts={1}(ms),total={2},used={3},len={4}.", "Enqueue {0},ts={1}(ms),total={2},used={3},len={4}.");
      this.messages.v("Schedule incoming packet,ts={0}(ms),wait={1}(ms),cost={2}(ms),n={3}.", "Schedule incoming packet,ts={0}(ms),wait={1}(ms),cost={2}(ms),n={3}.");
      this.messages.v("Failed attempt to schedule incoming packet,ts={0}(ms),wait={1}(ms),n={2}.", "Failed attempt to schedule incoming packet,ts={0}(ms),wait={1}(ms),n={2}.");
      this.messages.v("Create thread to schedule incoming packet,ts={0}(ms),total={1},used={2},n={3}", "Create thread to schedule incoming packet,ts={0}(ms),total={1},used={2},n={3}");
      this.messages.v("Thread to schedule {0} exited,ts={1}(ms),lifecycle={2}(ms),total={3},used={4},n={5}", "Thread to schedule {0} exited,ts={1}(ms),lifecycle={2}(ms),total={3},used={4},n={5}");
      this.messages.v("Fatal exception to schedule incoming packet,ts={0}(ms),n={1},{2}", "Fatal exception to schedule incoming packet,ts={0}(ms),n={1},{2}");
      this.messages.v("Invalid connection. The current connection could be disconnected or not be available.{0},{1}", "Invalid connection. The current connection could be disconnected or not be available.{0},{1}");
      this.messages.v("No selected database.", "No selected database.");
      this.messages.v("This application is unable to connect to EvdeFen Connect Cloud due to a large number of metadata requests. Please reach out to support@evdefen.com for help resolving this issue.", "This application is unable to connect to EvdeFen Connect Cloud due to a large number of metadata requests. Please reach out to support@vendor.example for help resolving this issue.");
      this.messages.v("Insufficient filtering condition in WHERE clause for system table '{0}'", "Insufficient filtering condition in WHERE clause for system table '{0}'");
      this.messages.v("Require more threads to schedule SMP packet,max={0},used={1},n={2}. Please set an appropriate value for \"MaxSmpThreadNum\".", "Require more threads to schedule SMP packet,max={0},used={1},n={2}. Please set an appropriate value for \"MaxSmpThreadNum\".");
    }

    /// <summary>
    /// language must not be null, because Equals is called on it.
    /// </summary>
    public string Localize(string language, string message)
    {
      string result = message;
      if (language.Equals(MessageFormatter.K))
      {
        // The lookup runs for any key that reaches here. The input is replaced only when
        // StringUtil.aYV returns false for the looked-up text.
        string str = this.messages.i(message);
        if (!StringUtil.aYV(str))
          result = str;
      }
      return result;
    }

    public static string DescribeException(Exception error)
    {
      // The whole chain is written into one builder and returned as a single string.
      TextBuilder builder = new TextBuilder();
      ResourceMessages.AppendException(builder, error);
      return builder.ToString();
    }

    private static void AppendException(TextBuilder builder, Exception error)
    {
      // Each level writes its message and then its stack trace, with StringUtil.iqz after each.
      builder.acM(error.Message).acM(StringUtil.iqz);
      builder.acM(error.StackTrace).acM(StringUtil.iqz);
      Exception exception = error.InnerException;
      if (exception == null)
        return;
      // The top exception gets no prefix; each inner exception is marked with "Caused by: ".
      ResourceMessages.AppendCause(builder, exception, "Caused by: ");
    }

    /// <summary>
    /// Recursion goes one level per inner exception and stops at the first null InnerException, so
    /// a chain of n inner exceptions produces n "Caused by: " sections.
    /// </summary>
    private static void AppendCause(TextBuilder builder, Exception error, string prefix)
    {
      builder.acM(prefix).acM(error.Message).acM(StringUtil.iqz);
      builder.acM(error.StackTrace).acM(StringUtil.iqz);
      Exception exception = error.InnerException;
      if (exception == null)
        return;
      // The prefix is the same at every depth, so nested causes are not indented.
      ResourceMessages.AppendCause(builder, exception, "Caused by: ");
    }
  }
}
