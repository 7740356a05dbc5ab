using System;

namespace ALVARIO.CredentialStorage.Attributes
{
    /// <summary>
    /// Marks an entity property with the key it is saved under.
    /// </summary>
    class EntityAttribute : Attribute
    {
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Initializes an instance of the Entity attribute class.
        /// </summary>
        /// <param name="name">the name of the key.</param>
        public EntityAttribute(string name)
        {
            Name = name;
        }
    }
}
