using ALVARIO.API.Enums;
using ALVARIO.Devices.Interfaces;
using System;

namespace ALVARIO.API.Interfaces
{
    /// <summary>
    /// Public replies of the ALVARIOConnection commands; each adds its payload to the status.
    /// </summary>
    public interface ISendDataResponse : IResponseStatus
    {
        string DeviceID { get; set; }
        byte[] Data { get; set; }
        byte[] OriginData { get; set; }
    }

    public interface IRefreshConfigurationResponse : IResponseStatus
    {
    }

    public interface IGetDevicesConfigurationResponse : IResponseStatus
    {
        string[] DeviceIDs { get; set; }
    }

    public interface ISetDevicesConfigurationResponse : IResponseStatus
    {
    }

    public interface IGetDevicesResponse : IResponseStatus
    {
        IDeviceBase[] Devices { get; set; }
    }

    public interface IGetFingerprintTemplateFormatResponse : IResponseStatus
    {
        FingerprintTemplateFormat TemplateFormat { get; set; }
    }

    public interface ISetFingerprintTemplateFormatResponse : IResponseStatus
    {
    }

    public interface IRefreshFingerprintTemplateFormatsResponse : IResponseStatus
    {
    }

    public interface IAddExternalDeviceResponse : IResponseStatus
    {
        string DeviceID { get; set; }
    }

    public interface IRemoveExternalDeviceResponse : IResponseStatus
    {
        Boolean Success { get; set; }
    }
}
