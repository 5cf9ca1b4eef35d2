/*
 * Enumerates Rhino releases by major version and bitness, most with a backup variant; obsolete
 * entries (false flag) still compile but raise a warning.
 */
using System;

namespace PluginUtilities.Objects
{
	public enum RhinoVersionEnum
	{
		[Obsolete("Version No Longer supported",false)]
		Rhinoceros_4,
		[Obsolete("Version No Longer supported", false)]
		Rhinoceros_5_x86,
		Rhinoceros_5_x64,
		[Obsolete("Version No Longer supported", false)]
		Rhinoceros_5_Backup_x86,
		Rhinoceros_5_Backup_x64,
		Rhinoceros_6_x64,
		Rhinoceros_6_Backup_x64,
		Rhinoceros_7_x64,
		Rhinoceros_7_Backup_x64,		
		Rhinoceros_8_x64,
		Rhinoceros_8_Backup_x64,
		Rhinoceros_9_x64,
		Rhinoceros_9_Backup_x64,
	}
}
