// Stand-in for the Smart Alert Pro plug-in (assembly Ralnedor.SAPAddin), not the real one: it reads an
// alert definition file, <Alerts><Alert List="..." EventType="All" Frequency="Immediate" /></Alerts>, and
// adds those alerts to the web for the current user.
using System;
using System.Xml.Linq;
using Microsoft.SharePoint;
using Ralnedor.SharePointInstaller.Ralnedor;

namespace Ralnedor.SAPAddin
{
    public class AlertWrapper : IProductAddin
    {
        public void Execute(SPWeb web, string filePath)
        {
            foreach (XElement alert in XDocument.Load(filePath).Root.Elements("Alert"))
            {
                web.Alerts.Add(web.Lists[(string)alert.Attribute("List")],
                    (SPEventType)Enum.Parse(typeof(SPEventType), (string)alert.Attribute("EventType") ?? "All"),
                    (SPAlertFrequency)Enum.Parse(typeof(SPAlertFrequency), (string)alert.Attribute("Frequency") ?? "Immediate"));
            }
        }
    }
}
