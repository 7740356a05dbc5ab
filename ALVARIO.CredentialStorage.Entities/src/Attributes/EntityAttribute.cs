/*
 * Names the dictionary key a property is stored under during entity conversion.
 */
namespace ALVARIO.CredentialStorage.Entities.Attributes
{
	using System;

	internal class EntityAttribute : Attribute
	{
		public string Name
		{
			get;
			set;
		}

		public EntityAttribute(string name)
		{
			Name = name;
		}
	}
}
