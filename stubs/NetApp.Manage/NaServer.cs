// Stand-in for NaServer of NetApp's Manageability SDK (NetApp.Manage), together with the filer behind it,
// a device that can't be had here. The filer SERVER is the folder /SERVER/; its ONTAPI answers from the
// description file /SERVER/ontap.xml:
//   <filer version="NetApp Release 9.1: ..." user="vsadmin" password="...">
//     <aggregate name="aggr1"/>
//     <volume name="vol_fin" junction-path="/fin" aggregate="aggr1" creation-time="1700000000"/>
//     <cifs-share share-name="fin" path="/fin" share-properties="browsable,oplocks"/>
//     <audit destination="/auditlog" enabled="true"/>
//   </filer>
// No folder or no file: the call fails as for an unreachable filer (a WebException of the transport);
// a wrong user or password: ONTAPI refuses the login (NaException). Calls that change the filer write
// the file back; a created volume also gets its folder under /SERVER/c$ at its junction path.
// An iterator that finds no record answers without attributes-list, as ONTAPI does.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace NetApp.Manage
{
    public class NaServer
    {
        private readonly string m_Server;
        private string m_User;
        private string m_Password;

        /// <summary>
        /// This stub ignores both version numbers; the real NaServer sends them as the ONTAPI
        /// version of each request.
        /// </summary>
        public NaServer(string server, int majorVersion, int minorVersion)
        {
            m_Server = server;
        }

        public void SetAdminUser(string user, string password)
        {
            m_User = user;
            m_Password = password;
        }

        public NaElement InvokeElem(NaElement request)
        {
            string filerFile = "/" + m_Server + "/ontap.xml";
            if (!File.Exists(filerFile))
            {
                throw new WebException("Unable to connect to the remote server " + m_Server, WebExceptionStatus.ConnectFailure);
            }
            XElement filer = XDocument.Load(filerFile).Root;
            if ((string)filer.Attribute("user") != m_User || (string)filer.Attribute("password") != m_Password)
            {
                throw new NaException("Authorization failed: wrong user name or password");
            }

            NaElement results = new NaElement("results");
            XElement audit = filer.Element("audit");
            // Iterator calls here ignore any query, desired-attributes or max-records in the
            // request and answer with every record at once and no next-tag, whereas ONTAPI pages
            // its answers by max-records and returns a next-tag while records remain.
            switch (request.Name)
            {
                case "system-get-version":
                    results.AddNewChild("version", (string)filer.Attribute("version"));
                    return results;

                case "volume-get-iter":
                    NaElement volumes = new NaElement("attributes-list");
                    foreach (XElement volume in filer.Elements("volume"))
                    {
                        NaElement idAttributes = new NaElement("volume-id-attributes");
                        idAttributes.AddNewChild("name", (string)volume.Attribute("name"));
                        idAttributes.AddNewChild("junction-path", (string)volume.Attribute("junction-path"));
                        idAttributes.AddNewChild("containing-aggregate-name", (string)volume.Attribute("aggregate"));
                        idAttributes.AddNewChild("creation-time", (string)volume.Attribute("creation-time"));
                        NaElement attributes = new NaElement("volume-attributes");
                        attributes.AddChildElement(idAttributes);
                        volumes.AddChildElement(attributes);
                    }
                    return Iter(results, volumes);

                case "cifs-share-get-iter":
                    NaElement shares = new NaElement("attributes-list");
                    foreach (XElement share in filer.Elements("cifs-share"))
                    {
                        NaElement cifsShare = new NaElement("cifs-share");
                        cifsShare.AddNewChild("share-name", (string)share.Attribute("share-name"));
                        cifsShare.AddNewChild("path", (string)share.Attribute("path"));
                        NaElement properties = new NaElement("share-properties");
                        foreach (string property in ((string)share.Attribute("share-properties") ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            properties.AddNewChild("cifs-share-properties", property);
                        }
                        cifsShare.AddChildElement(properties);
                        shares.AddChildElement(cifsShare);
                    }
                    return Iter(results, shares);

                case "fileservice-audit-config-get-iter":
                    NaElement configs = new NaElement("attributes-list");
                    if (audit != null)
                    {
                        NaElement config = new NaElement("fileservice-audit-config");
                        config.AddNewChild("destination", (string)audit.Attribute("destination"));
                        config.AddNewChild("is-enabled", (string)audit.Attribute("enabled"));
                        configs.AddChildElement(config);
                    }
                    return Iter(results, configs);

                case "volume-create":
                    string aggregate = request.GetChildContent("containing-aggr-name");
                    string junction = request.GetChildContent("junction-path");
                    if (!filer.Elements("aggregate").Any(a => (string)a.Attribute("name") == aggregate))
                    {
                        throw new NaException("Aggregate \"" + aggregate + "\" does not exist");
                    }
                    if (filer.Elements("volume").Any(v => (string)v.Attribute("name") == request.GetChildContent("volume")))
                    {
                        throw new NaException("Duplicate volume name " + request.GetChildContent("volume"));
                    }
                    filer.Add(new XElement("volume", new XAttribute("name", request.GetChildContent("volume")), new XAttribute("junction-path", junction),
                        new XAttribute("aggregate", aggregate), new XAttribute("creation-time", DateTimeOffset.UtcNow.ToUnixTimeSeconds())));
                    Directory.CreateDirectory("/" + m_Server + "/c$" + junction);
                    break;

                case "fileservice-audit-config-create":
                    if (audit != null)
                    {
                        throw new NaException("duplicate entry");
                    }
                    filer.Add(new XElement("audit", new XAttribute("destination", request.GetChildContent("destination")), new XAttribute("enabled", "false")));
                    break;

                case "fileservice-audit-config-modify":
                case "fileservice-audit-enable":
                    if (audit == null)
                    {
                        throw new NaException("entry doesn't exist");
                    }
                    if (request.Name == "fileservice-audit-enable")
                    {
                        audit.SetAttributeValue("enabled", "true");
                    }
                    else
                    {
                        audit.SetAttributeValue("destination", request.GetChildContent("destination"));
                    }
                    break;

                default:
                    throw new NaException("Unable to find API: " + request.Name);
            }
            filer.Document.Save(filerFile);
            return results;
        }

        private static NaElement Iter(NaElement results, NaElement list)
        {
            if (list.GetChildren().Count > 0)
            {
                results.AddChildElement(list);
            }
            results.AddNewChild("num-records", list.GetChildren().Count.ToString());
            return results;
        }
    }
}
