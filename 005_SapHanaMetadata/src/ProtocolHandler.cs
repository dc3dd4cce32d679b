using System;
using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>
	/// Runs the provider scripts the OAuth manager asks for. Only the two OAuth scripts exist
	/// here: GetOAuthAccessToken.rsb gets a token and RefreshOAuthAccessToken.rsb refreshes one,
	/// both through the connection's OAuth settings (OAuthBase) and the token request operation;
	/// aYa finds a script by name (null when there is none). H makes the handle a script runs
	/// with: the request's inputs and the connection.
	/// </summary>
	internal sealed class ProtocolHandler
	{
		private const string GetTokenScript = "GetOAuthAccessToken.rsb";
		private const string RefreshTokenScript = "RefreshOAuthAccessToken.rsb";

		private readonly DataConnection connection;
		private readonly IDataAccess access;

		public ProtocolHandler(DataConnection connection, IDataAccess access)
		{
			this.connection = connection;
			this.access = access;
		}

		public object aYa(string name)
		{
			if (string.Equals(name, GetTokenScript, StringComparison.OrdinalIgnoreCase))
			{
				return GetTokenScript;
			}
			if (string.Equals(name, RefreshTokenScript, StringComparison.OrdinalIgnoreCase))
			{
				return RefreshTokenScript;
			}
			return null;
		}

		public ConnectionHandle3 H(ScriptRequest query, RequestContext callback)
		{
			ConnectionInfo input = new ConnectionInfo();
			foreach (System.Collections.DictionaryEntry parameter in query.Parameters)
			{
				input.Ik((string)parameter.Key, parameter.Value == null ? null : parameter.Value.ToString());
			}
			AttributeTable objects = new AttributeTable();
			objects.F("connection", connection);
			objects.F("context", callback);
			if (access != null)
			{
				objects.F("access", access);
			}
			return new ConnectionHandle3(input, objects);
		}

		/// <summary>Runs the script with the handle; its outputs become the handle's items.</summary>
		internal void Run(ConnectionHandle3 handle, object script, HeaderDictionary parameters)
		{
			string name = (string)aYa(script as string);
			if (name == null)
			{
				throw new EvaluationException("ProtocolHandler", "The script " + script + " was not found.");
			}
			RequestContext context = handle.ZT("context") as RequestContext ?? new RequestContext();
			context.SetObject("connection", connection);
			foreach (System.Collections.DictionaryEntry parameter in parameters)
			{
				context.SetInput(((string)parameter.Key).ToLowerInvariant(), parameter.Value == null ? null : parameter.Value.ToString());
			}
			if (name == RefreshTokenScript)
			{
				context.SetInput("granttype", "REFRESH");
			}
			else if (!string.IsNullOrEmpty(context.Zj("verifier")))
			{
				context.SetInput("granttype", "CODE");
			}
			OperationParams operationParameters = new OperationParams();
			if (name == RefreshTokenScript)
			{
				operationParameters.Ik("OAuthRefreshToken", context.Zj("oauthrefreshtoken"));
			}
			operationParameters.Ik("verifier", context.Zj("verifier"));
			OAuthBase oauth = connection.H() ?? new OAuthBase();
			oauth.ProcessTokenRequest(context, operationParameters);
			foreach (ConnectionInfo output in context.Outputs)
			{
				ConnectionInfo item = handle.VZ();
				foreach (string key in new[] { "oauthaccesstoken", "oauthrefreshtoken", "expiresin" })
				{
					item.Ik(key, output.Zo(key));
				}
				handle.hY();
			}
		}
	}
}
