/*
 * Attribute that tags an entity property with the short key name it is stored under.
 */
using System;

namespace ALVARIO.PasswordStorage.Entities.Attributes
{
    internal class EntityAttribute : Attribute
    {
        public string Name { get; set; }

        public EntityAttribute(string name)
        {
            this.Name = name;
        }
    }
}
