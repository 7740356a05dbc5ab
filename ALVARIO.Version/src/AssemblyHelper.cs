namespace ALVARIO.Version
{
	using System;
	using System.Diagnostics;
	using System.IO;
	using System.Runtime.InteropServices;

	internal static class AssemblyHelper
	{
		/// <summary>
		/// Gets date build for a given assembly. Note: The date may not mean anything and may be
		/// changed at runtime.
		/// </summary>
		/// <param name="assemblyPath">Given assembly</param>
		/// <returns>Time or null if not found</returns>
		public static DateTime? GetBuildDateTimeUtc( string assemblyPath )
		{
			// https://stackoverflow.com/questions/1600962/displaying-the-build-date

			if ( File.Exists( assemblyPath ) )
			{
				// Any read or marshalling failure falls through to return null instead of
				// throwing.
				try
				{
					// Buffer is sized for the file header, but never below 4 so the 4-byte reads
					// before it always fit.
					byte[] data = new byte[ Math.Max( Marshal.SizeOf( typeof( _IMAGE_FILE_HEADER ) ), 4 ) ]; // 4 = PE00

					using ( FileStream file = new FileStream( assemblyPath, FileMode.Open, FileAccess.Read ) )
					{
						// PE Header starts @ 0x3C (60). Its a 4 byte header.
						file.Position = 0x3C;
						// The 4 bytes at 0x3C hold the file offset of the PE signature, read
						// little-endian.
						file.Read( data, 0, 4 );
						file.Position = BitConverter.ToUInt32( data, 0 ); // Jump to PE header.
						file.Read( data, 0, 4 ); // Skip 'PE\0' bytes.
						// Reads exactly one _IMAGE_FILE_HEADER's worth of bytes, which follow the
						// 4-byte signature.
						file.Read( data, 0, data.Length );
					}

					// Pinned so the buffer's address stays fixed while PtrToStructure copies from
					// it.
					GCHandle pinnedMemory = GCHandle.Alloc( data, GCHandleType.Pinned );
					try
					{
						var header =
							( _IMAGE_FILE_HEADER )Marshal.PtrToStructure(
								pinnedMemory.AddrOfPinnedObject(),
								typeof( _IMAGE_FILE_HEADER )
							);

						// TimeDateStamp is seconds since 1970-01-01 UTC; e.g. 86400 gives
						// 1970-01-02. Any value the linker stored is returned as is.
						return new DateTime( 1970, 1, 1 ) + new TimeSpan( header.TimeDateStamp * TimeSpan.TicksPerSecond );
					}
					finally
					{
						pinnedMemory.Free();
					}
				}
				catch
				{
				}
			}

			return null;
		}

		public static string GetVersion( string assemblyPath )
		{
			if ( File.Exists( assemblyPath ) )
			{
				// ProductVersion comes from the file's version resource and may itself be null.
				return FileVersionInfo.GetVersionInfo( assemblyPath ).ProductVersion;
			}

			return null;
		}

		/// <summary>
		/// Field order and sizes must stay as they are, since the struct is copied straight from
		/// the file bytes.
		/// </summary>
		[StructLayout( LayoutKind.Sequential )]
		public struct _IMAGE_FILE_HEADER
		{
			public ushort Machine;
			public ushort NumberOfSections;
			public uint TimeDateStamp;
			public uint PointerToSymbolTable;
			public uint NumberOfSymbols;
			public ushort SizeOfOptionalHeader;
			public ushort Characteristics;
		}
	}
}
