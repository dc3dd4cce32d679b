using System.Text.Json;

namespace SapHana.Metadata
{
	/// <summary>
	/// Turns JSON into rows: G sets the path of the rows ("/json" the document; an array gives one
	/// row an item) and, optionally, the names to keep (null keeps all); O parses a text and A
	/// gives the rows, each a ConnectionInfo of the members' text (string values unescaped). With
	/// u(true) members of nested objects are kept too, named "parent.child".
	/// </summary>
	internal sealed class JsonRowExtractor
	{
		private readonly ConnectionHandle3 handle;
		private bool flatten;
		private AttributeTable columns;
		private string path = "/json";
		private readonly ItemList3<ConnectionInfo> rows = new ItemList3<ConnectionInfo>();

		public JsonRowExtractor(ConnectionHandle3 handle)
		{
			this.handle = handle;
		}

		public void u(bool value)
		{
			flatten = value;
		}

		public void G(AttributeTable names, string rowPath, bool nested)
		{
			columns = names;
			path = string.IsNullOrEmpty(rowPath) ? "/json" : rowPath;
			flatten = flatten || nested;
		}

		public void O(string json)
		{
			rows.Clear();
			using (JsonDocument document = JsonDocument.Parse(json ?? ""))
			{
				JsonElement element = document.RootElement;
				foreach (string part in path.Split('/', System.StringSplitOptions.RemoveEmptyEntries))
				{
					if (part == "json")
					{
						continue;
					}
					if (element.ValueKind != JsonValueKind.Object || !element.TryGetProperty(part, out element))
					{
						return;
					}
				}
				if (element.ValueKind == JsonValueKind.Array)
				{
					foreach (JsonElement item in element.EnumerateArray())
					{
						rows.Add(Row(item));
					}
				}
				else
				{
					rows.Add(Row(element));
				}
			}
		}

		private ConnectionInfo Row(JsonElement element)
		{
			ConnectionInfo row = new ConnectionInfo();
			if (element.ValueKind == JsonValueKind.Object)
			{
				Add(row, "", element);
			}
			return row;
		}

		private void Add(ConnectionInfo row, string prefix, JsonElement element)
		{
			foreach (JsonProperty member in element.EnumerateObject())
			{
				string name = prefix + member.Name;
				if (member.Value.ValueKind == JsonValueKind.Object && flatten)
				{
					Add(row, name + ".", member.Value);
					continue;
				}
				if (columns != null && !columns.ContainsKey(name))
				{
					continue;
				}
				row.Ik(name, member.Value.ValueKind == JsonValueKind.String ? member.Value.GetString() : member.Value.GetRawText());
			}
		}

		public ItemList3<ConnectionInfo> A()
		{
			return rows;
		}
	}
}
