/*
 * Contract for an add-in loaded at runtime that processes a file against an SPWeb.
 */
using Microsoft.SharePoint;

namespace Ralnedor.SharePointInstaller.Ralnedor
{
    public interface IProductAddin
    {
        void Execute(SPWeb web, string filePath);
    }
}
