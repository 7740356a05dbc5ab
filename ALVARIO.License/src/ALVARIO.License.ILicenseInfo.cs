/*
 * Declares a disposable contract for querying a single license: the response it wraps, its
 * modules, counts and codes, and separate checks on whether it is active, such as hardware stamp,
 * validity dates and maximum version.
 */
using System;
using LCS.Models;
using System.Collections.Generic;
using LCS.Server.LicenseProvider.SQL.Utils;

namespace ALVARIO.License
{
    internal interface ILicenseInfo : IDisposable
    {
        ILicenseResponse License { get; }

        IList<string> GetModules();

        bool IsLicenseActiveHardwareStamp();
        bool IsLicenseActiveValidFrom();
        bool IsLicenseActiveValidTo();
        bool IsLicenseActiveMaxVer();
        bool IsLicenseActiveMaxVerDate();
        bool IsLicenseExists();
        bool IsLicenseActive();
        bool IsLicenceFile();
        bool IsLicenseTrial();
        bool IsLicenseTools();
        /// <summary>
        /// These nullable results can return null as well as true or false, so callers must handle
        /// all three values.
        /// </summary>
        bool? CanUseVersion(string version);
        bool? CanUseVersionDate(long versionCreation);
        string GetLicenseCode();
        string GetHardwareStamp();
        int? GetLicensesCount();
        int? GetModulesParam();
        /// <summary>
        /// Gets instance of <see cref="CustomResponseData"/> class that represents custom response data
        /// </summary>
        CustomResponseData GetCustomResponseData();
    }
}
