/*
 * Contract for reading the service's version and build time and checking each against a given
 * maximum.
 */
namespace ALVARIO.Version
{
	using System;

	internal interface IServiceInfo
	{
		string GetServiceVersion();

		bool IsValidServiceVersion( string maxVer );

		bool IsValidServiceVersion( string maxVer, string serviceVer );

		DateTime? GetServiceBuildDateTimeUtc();

		bool IsValidServiceBuildDateTimeUtc( DateTime? maxVerDate );
	}
}
