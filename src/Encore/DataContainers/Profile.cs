using Encore.DataContainers.Entity;

namespace Encore.DataContainers.Profile
{
	/// <summary>
	/// The catalogue of entity settings.
	/// </summary>
	public static class EntitySettingDefinitions
	{
		/// <summary>
		/// True when the company filters patients by group.
		/// </summary>
		public static readonly EntitySettingDefinition.SettingDefinition PatientGroupEnabled = new EntitySettingDefinition.SettingDefinition("PatientGroupEnabled", false);
	}
}
