namespace SapHana.Metadata
{
    using System;
    using System.Data.Common;
    using System.Data.CData.SAPHANA;

    /// <summary>
    /// Creates and localizes the exceptions raised by the provider.
    /// </summary>
    internal class HanaErrorFactory : ErrorFactoryBase
    {
        /// <summary>
        /// The instance.
        /// </summary>
        private static HanaErrorFactory instance; 

        /// <summary>
        /// The localized messages.
        /// </summary>
		private IndexMap<string, string> localizedMessages;

        /// <summary>
        /// Initializes the <see cref="HanaErrorFactory"/> class.
        /// </summary>
        static HanaErrorFactory()
        {
            // The single shared instance is the localizer that FormatMessage passes on.
            instance = new HanaErrorFactory();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HanaErrorFactory"/> class.
        /// </summary>
        public HanaErrorFactory()
        {
			// Keys must match the English message text exactly, because Localize looks messages up
			// by the raw text it receives.
			this.localizedMessages = new IndexMap<string, string>();
			this.localizedMessages.v("More restrictions were provided than the requested schema ('{0}') supports.", "TBD");
			this.localizedMessages.v("The command could not be executed within the specified timeout.", "TBD");
			this.localizedMessages.v("The connection is already open.", "TBD");
			this.localizedMessages.v("Cannot execute a command on a closed connection.", "TBD");
			this.localizedMessages.v("You must specify a connection object before executing the command.", "TBD");
			this.localizedMessages.v("Cannot read a closed data reader.", "TBD");
			this.localizedMessages.v("Cannot access values on result set without calling Read() at least once.", "TBD");
			this.localizedMessages.v("Cannot read past the last record in the result set.", "TBD");
			this.localizedMessages.v("This method or property cannot be called on Null values.", "TBD");
			this.localizedMessages.v("The specified command cannot be executed when offline.", "TBD");
			this.localizedMessages.v("", "TBD");
			this.localizedMessages.v("A connection must be opened before it can be tested.", "TBD");
			this.localizedMessages.v("Invalid attempt to call NextResult when reader is closed.", "TBD");
			this.localizedMessages.v("The requested collection ({0}) is not defined.", "TBD");
			this.localizedMessages.v("The provider does not support bytes type now.", "TBD");
			this.localizedMessages.v("Invalid parameters.", "TBD");
        }

        /// <summary>
        /// Returns the default message for the given error code.
        /// </summary>
        /// <param name="errorCode">
        /// The error code.
        /// </param>
        /// <returns>
        /// The default message.
        /// </returns>
        private static string GetDefaultMessage(int errorCode)
        {
            // Codes not listed here, 500 included, give an empty message;
            // CreateExceptionWithDetail then yields just "--" followed by the detail.
            switch (errorCode)
            {
                case 101:
                    return "The command could not be executed within the specified timeout.";
                case 200:
                    return "The connection is already open.";
                case 201:
                    return "Cannot execute a command on a closed connection.";
                case 240:
                    return "You must specify a connection object before executing the command.";
                case 300:
                    return "Cannot read a closed data reader.";
                case 301:
                    return "Cannot access values on result set without calling Read() at least once.";
                case 302:
                    return "Cannot read past the last record in the result set.";
                case 401:
                    return "This method or property cannot be called on Null values.";
                case 450:
                    return "The specified command cannot be executed when offline.";
                case 500:
                    return "";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Converts an exception.
        /// </summary>
        /// <param name="exception">
        /// The exception.
        /// </param>
        /// <returns>
        /// The object.
        /// </returns>
        public static Exception WrapException(Exception exception)
        {
            // These defaults of 0 and "" remain when no ServerErrorException is found in the
            // chain.
            int lastError = 0;
            string sqlState = "";

			Exception current = exception;
            // The outermost ServerErrorException in the InnerException chain supplies the server
            // error and SQL state.
            while (current != null)
            {
                if (current is ServerErrorException)
                {
                    lastError = ((ServerErrorException)current).y();
                    sqlState = ((ServerErrorException)current).J();
                    break;
                }
                
                current = current.InnerException;
            }

            // The code is always 500 and the message is the wrapped exception's own; exception
            // must not be null, since its Message is read.
            return new SAPHANAException(500, lastError, sqlState, exception.Message, exception);
        }

        /// <summary>
        /// Returns the localized message.
        /// </summary>
        /// <param name="className">
        /// The class name.
        /// </param>
        /// <param name="value">
        /// The message.
        /// </param>
        /// <returns>
        /// The localized message.
        /// </returns>
        public string Localize(string className, string value)
        {
            string result = value;

            // Only messages from the class named by MessageFormatter.K are looked up; any other
            // message, or one without an entry, is returned unchanged.
            if (className.Equals(global::MessageFormatter.K))
            {
                string localized = this.localizedMessages.i(value);
                if (localized != null)
                {
                    result = localized;
                }
            }

            return result;
        }
        
        /// <summary>
        /// Returns a formatted exception message.
        /// </summary>
        /// <param name="message">
        /// The message.
        /// </param>
        /// <param name="args">
        /// The message arguments.
        /// </param>
        /// <returns>
        /// The exception message.
        /// </returns>
        public static string FormatMessage(string message, params object[] args)
        {
            // Formatting goes through the shared instance so that Localize is applied.
            return global::MessageFormatter.n(HanaErrorFactory.instance, message, args);
        }

        /// <summary>
        /// Returns an exception object having the given code.
        /// </summary>
        /// <param name="errorCode">
        /// The error code.
        /// </param>
        /// <param name="detail">
        /// The detail message.
        /// </param>
        /// <param name="value">
        /// The optional inner exception as the first item.
        /// </param>
        /// <returns>
        /// The object.
        /// </returns>
        public static DbException CreateExceptionWithDetail(int errorCode, string detail, params object[] value)
        {
            // For example, code 200 with detail "x" gives "The connection is already open.--x".
            // Only a first argument that is an Exception becomes the inner exception.
            return HanaErrorFactory.BuildException(errorCode, HanaErrorFactory.GetDefaultMessage(errorCode) + "--" + detail, value != null && value.Length != 0 ? value[0] as Exception : null);
        }

        /// <summary>
        /// Returns a SAPHANAException object.
        /// </summary>
        /// <param name="errorCode">
        /// The error code.
        /// </param>
        /// <returns>
        /// The object.
        /// </returns>
        public static SAPHANAException CreateException(int errorCode)
        {
            return HanaErrorFactory.BuildException(errorCode, HanaErrorFactory.GetDefaultMessage(errorCode), null);
        }
        
        /// <summary>
        /// Returns a SAPHANAException object.
        /// </summary>
        /// <param name="errorCode">
        /// The error code.
        /// </param>
        /// <param name="message">
        /// The message.
        /// </param>
        /// <returns>
        /// The object.
        /// </returns>
        public static SAPHANAException CreateExceptionWithMessage(int errorCode, string message)
        {
            return HanaErrorFactory.BuildException(errorCode, message, null);
        }

        /// <summary>
        /// Returns a SAPHANAException object.
        /// </summary>
        /// <param name="errorCode">
        /// The error code.
        /// </param>
        /// <param name="message">
        /// The message.
        /// </param>
        /// <param name="innerException">
        /// The original exception.
        /// </param>
        /// <returns>
        /// The object.
        /// </returns>
        public static SAPHANAException BuildException(int errorCode, string message, Exception innerException)
        {
            // Same chain walk as WrapException; innerException itself is checked first, and a null
            // inner exception leaves 0 and "".
            int number = 0;
            string sequence = "";

            Exception current = innerException;
            while (current != null)
            {
                if (current is ServerErrorException)
                {
                    number = ((ServerErrorException)current).y();
                    sequence = ((ServerErrorException)current).J();
                    break;
                }
                
                current = current.InnerException;
            }

            return new SAPHANAException(errorCode, number, sequence, message, innerException);
        }
    }
}
