// Stand-in for the Microsoft.Owin.Security package, which is not served here. It holds only the
// two data-protection interfaces whose fields Microsoft.AspNet.SignalR.Core declares, so the
// SignalR assembly's types load when MVC scans bin for controllers.
namespace Microsoft.Owin.Security.DataProtection
{
    public interface IDataProtector
    {
        byte[] Protect(byte[] userData);
        byte[] Unprotect(byte[] protectedData);
    }

    public interface IDataProtectionProvider
    {
        IDataProtector Create(params string[] purposes);
    }
}
