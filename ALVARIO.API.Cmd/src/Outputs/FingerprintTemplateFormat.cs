using System.Collections.Generic;

namespace ALVARIO.API.Cmd.Outputs
{
	/// <summary>
	/// The fingerprint template format of an application, by name.
	/// </summary>
	internal class FingerprintTemplateFormat : Output
	{
		public API.Enums.FingerprintTemplateFormat TemplateFormat { get; private set; }

		public FingerprintTemplateFormat(API.Enums.FingerprintTemplateFormat templateFormat)
		{
			TemplateFormat = templateFormat;
		}

		protected override string ItemName
		{
			get { return "FingerprintTemplateFormat"; }
		}

		protected override string[] Fields
		{
			get { return new[] { "TemplateFormat" }; }
		}

		protected override IEnumerable<object[]> Items
		{
			get { yield return new object[] { TemplateFormat.ToString() }; }
		}
	}
}
