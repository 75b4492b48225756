using System.Collections.Generic;

namespace Encore.DataContainers.Entity
{
	/// <summary>
	/// The levels of the entity hierarchy that hold settings.
	/// </summary>
	public enum EntityHierarchyLevel
	{
		Company
	}

	/// <summary>
	/// Holds the definition of an entity setting.
	/// </summary>
	public class EntitySettingDefinition
	{
		/// <summary>
		/// A setting's name and default.
		/// </summary>
		public class SettingDefinition
		{
			/// <summary>
			/// Defines a setting.
			/// </summary>
			public SettingDefinition(string name, object defaultValue)
			{
				Name = name;
				DefaultValue = defaultValue;
			}

			/// <summary>
			/// The setting's name.
			/// </summary>
			public string Name { get; private set; }

			/// <summary>
			/// The value of the setting where none is stored.
			/// </summary>
			public object DefaultValue { get; private set; }
		}
	}

	/// <summary>
	/// The value of one entity setting.
	/// </summary>
	public class EntitySetting
	{
		private readonly object _value;

		/// <summary>
		/// Creates a setting holding the value.
		/// </summary>
		public EntitySetting(object value)
		{
			_value = value;
		}

		/// <summary>
		/// The setting's value.
		/// </summary>
		public T GetValue<T>()
		{
			return (T)_value;
		}
	}

	/// <summary>
	/// The settings stored for an entity, by setting name.
	/// </summary>
	public class EntitySettings
	{
		private readonly IDictionary<string, object> _values;

		/// <summary>
		/// Creates the settings from their stored values, by setting name.
		/// </summary>
		public EntitySettings(IDictionary<string, object> values)
		{
			_values = values;
		}

		/// <summary>
		/// The setting of the definition: its stored value, else the definition's default.
		/// </summary>
		public EntitySetting GetSettingByDefinition(EntitySettingDefinition.SettingDefinition definition)
		{
			object value;
			return new EntitySetting(_values.TryGetValue(definition.Name, out value) ? value : definition.DefaultValue);
		}
	}
}
