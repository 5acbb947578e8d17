namespace CloudManager.Providers
{
	/// <summary>
	/// Gemeinsame Hilfsfunktionen fuer Dateinamen der Cloud-Provider.
	/// </summary>
	public static class CloudFileNameHelper
	{
		/// <summary>
		/// Extrahiert die Datei-Endung exakt (inkl. Punkt), lower-cased. Leerer String wenn keine Endung.
		/// </summary>
		public static string GetExtensionSafe(string name)
		{
			if (string.IsNullOrEmpty(name)) return "";
			int dotIndex = name.LastIndexOf('.');
			// A name without a dot, or one ending in a dot like "file.", gives an empty string
			// rather than a lone ".".
			if (dotIndex < 0 || dotIndex == name.Length - 1) return "";
			// Slash nach dem letzten Punkt -> kein echter Dateiname-Pfad (z.B. ".cache/mycache") ignorieren
			if (name.LastIndexOfAny(new char[] { '/', '\\' }) > dotIndex) return "";
			return name.Substring(dotIndex).ToLowerInvariant();
		}
	}
}
