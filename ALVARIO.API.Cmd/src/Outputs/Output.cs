using ALVARIO.API.Cmd.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace ALVARIO.API.Cmd.Outputs
{
	/// <summary>
	/// An output made of items with named fields, the same fields in every item, rendered as
	/// "Field: value" lines (fields without a value left out), CSV with a header line, XML or
	/// JSON. A list output (ListName set) renders its items in a list element or array, even
	/// when there is only one or none.
	/// </summary>
	internal abstract class Output : IOutput
	{
		protected abstract string ItemName { get; }

		protected virtual string ListName
		{
			get { return null; }
		}

		protected abstract string[] Fields { get; }

		protected abstract IEnumerable<object[]> Items { get; }

		public string DefaultOutput()
		{
			StringBuilder sb = new StringBuilder();
			foreach (var item in Items)
			{
				for (int i = 0; i < Fields.Length; i++)
				{
					if (item[i] != null)
					{
						sb.AppendLine(Fields[i] + ": " + item[i]);
					}
				}
				sb.AppendLine();
			}
			return sb.ToString();
		}

		public string CsvOutput()
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendLine(string.Join(",", Fields.Select(CsvValue)));
			foreach (var item in Items)
			{
				sb.AppendLine(string.Join(",", item.Select(CsvValue)));
			}
			return sb.ToString();
		}

		public string XmlOutput()
		{
			var items = Items.Select(item => new XElement(ItemName, Fields.Select((field, i) => new XElement(field, item[i] ?? string.Empty))));
			var root = ListName == null ? items.First() : new XElement(ListName, items);
			return new XDeclaration("1.0", "utf-8", null).ToString() + Environment.NewLine + root.ToString() + Environment.NewLine;
		}

		public string JsonOutput()
		{
			var items = Items.Select(item => new JObject(Fields.Select((field, i) => new JProperty(field, item[i]))));
			JToken root = ListName == null ? (JToken)items.First() : new JArray(items);
			return root.ToString(Formatting.Indented) + Environment.NewLine;
		}

		private static string CsvValue(object value)
		{
			string text = Convert.ToString(value) ?? string.Empty;
			if (text.IndexOfAny(new[] { ',', '"', '\r', '\n' }) >= 0)
			{
				text = "\"" + text.Replace("\"", "\"\"") + "\"";
			}
			return text;
		}
	}
}
