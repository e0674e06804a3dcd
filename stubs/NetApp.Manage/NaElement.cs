// Stand-in for NaElement of NetApp's Manageability SDK (NetApp.Manage), which can't be had here:
// an ONTAPI request or reply element, with only the members the project's NetAppApi calls.
using System.Collections.Generic;

namespace NetApp.Manage
{
    public class NaElement
    {
        private readonly List<NaElement> m_Children = new List<NaElement>();
        private string m_Content;

        public NaElement(string name)
        {
            Name = name;
        }

        public NaElement(string name, string content) : this(name)
        {
            m_Content = content;
        }

        public string Name { get; private set; }

        public string GetContent()
        {
            return m_Content;
        }

        public void AddNewChild(string name, string content)
        {
            m_Children.Add(new NaElement(name, content));
        }

        public void AddChildElement(NaElement child)
        {
            m_Children.Add(child);
        }

        public NaElement GetChildByName(string name)
        {
            return m_Children.Find(child => child.Name == name);
        }

        public string GetChildContent(string name)
        {
            NaElement child = GetChildByName(name);
            return child == null ? null : child.GetContent();
        }

        public List<NaElement> GetChildren()
        {
            return m_Children;
        }
    }
}
