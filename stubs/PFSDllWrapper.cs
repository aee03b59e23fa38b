// Stand-in for the parameter-file library that InterpolationCore and the engine write and read
// input and output files with. It keeps a tree of targets, sections and keywords behind IntPtr
// handles and stores it as a plain text file of its own design:
//   {NAME        opens a target or section
//   }            closes it
//   NAME<TAB>i:1<TAB>d:2.5<TAB>s:text   a keyword with its typed parameters; strings hold no
//                                       tab or line break
namespace LANNOLOR.PFS
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;

    public static class PFSDllWrapper
    {
        private class Section
        {
            public string Name;
            public Section Parent;
            // Sections and keywords in the order they were added.
            public readonly List<object> Items = new List<object>();
        }

        private class Keyword
        {
            public string Name;
            public readonly List<object> Parameters = new List<object>();
        }

        // A file is the root section that holds its targets.
        private class Document : Section
        {
            public Section Open;
            public Keyword LastKeyword;
        }

        private static readonly Dictionary<IntPtr, Section> _handles = new Dictionary<IntPtr, Section>();
        private static long _nextHandle;

        private static IntPtr NewHandle(Section value)
        {
            lock (_handles)
            {
                var handle = new IntPtr(++_nextHandle);
                _handles[handle] = value;
                return handle;
            }
        }

        private static T Get<T>(IntPtr handle) where T : Section
        {
            lock (_handles)
            {
                Section value;
                return _handles.TryGetValue(handle, out value) ? value as T : null;
            }
        }

        public static IntPtr pfsCreate()
        {
            var document = new Document();
            document.Open = document;
            return NewHandle(document);
        }

        public static void pfsClose(ref IntPtr pfsFile)
        {
            lock (_handles)
            {
                var document = Get<Document>(pfsFile);
                foreach (var handle in _handles.Where(h => Root(h.Value) == document).Select(h => h.Key).ToList())
                {
                    _handles.Remove(handle);
                }
            }
            pfsFile = IntPtr.Zero;
        }

        private static Section Root(Section section)
        {
            return section.Parent == null ? section : Root(section.Parent);
        }

        public static void pfsAddTarget(IntPtr pfsFile, string name)
        {
            pfsAddSection(pfsFile, name);
        }

        public static void pfsAddSection(IntPtr pfsFile, string name)
        {
            var document = Get<Document>(pfsFile);
            var section = new Section { Name = name, Parent = document.Open };
            document.Open.Items.Add(section);
            document.Open = section;
        }

        public static void pfsEndSection(IntPtr pfsFile)
        {
            var document = Get<Document>(pfsFile);
            document.Open = document.Open.Parent ?? document;
        }

        public static void pfsAddKeyword(IntPtr pfsFile, string name)
        {
            var document = Get<Document>(pfsFile);
            document.LastKeyword = new Keyword { Name = name };
            document.Open.Items.Add(document.LastKeyword);
        }

        public static void pfsAddKeyword(IntPtr pfsFile, string name, int value)
        {
            pfsAddKeyword(pfsFile, name);
            pfsAddInt(pfsFile, value);
        }

        public static void pfsAddKeyword(IntPtr pfsFile, string name, double value)
        {
            pfsAddKeyword(pfsFile, name);
            pfsAddDouble(pfsFile, value);
        }

        public static void pfsAddKeyword(IntPtr pfsFile, string name, string value)
        {
            pfsAddKeyword(pfsFile, name);
            pfsAddString(pfsFile, value);
        }

        public static void pfsAddInt(IntPtr pfsFile, int value)
        {
            Get<Document>(pfsFile).LastKeyword.Parameters.Add(value);
        }

        public static void pfsAddDouble(IntPtr pfsFile, double value)
        {
            Get<Document>(pfsFile).LastKeyword.Parameters.Add(value);
        }

        public static void pfsAddString(IntPtr pfsFile, string value)
        {
            Get<Document>(pfsFile).LastKeyword.Parameters.Add(value ?? string.Empty);
        }

        public static void pfsAddFilename(IntPtr pfsFile, string value)
        {
            pfsAddString(pfsFile, value);
        }

        public static void pfsWrite(IntPtr pfsFile, string filename)
        {
            var text = new StringBuilder();
            Write(Get<Document>(pfsFile), text, "");
            File.WriteAllText(filename, text.ToString());
        }

        private static void Write(Section section, StringBuilder text, string indent)
        {
            foreach (var item in section.Items)
            {
                var child = item as Section;
                if (child != null)
                {
                    text.Append(indent).Append('{').AppendLine(child.Name);
                    Write(child, text, indent + "  ");
                    text.Append(indent).AppendLine("}");
                    continue;
                }
                var keyword = (Keyword)item;
                text.Append(indent).Append(keyword.Name);
                foreach (var parameter in keyword.Parameters)
                {
                    text.Append('\t');
                    if (parameter is int)
                        text.Append("i:").Append(((int)parameter).ToString(CultureInfo.InvariantCulture));
                    else if (parameter is double)
                        text.Append("d:").Append(((double)parameter).ToString("R", CultureInfo.InvariantCulture));
                    else
                        text.Append("s:").Append(parameter);
                }
                text.AppendLine();
            }
        }

        /// <summary>
        /// Returns IntPtr.Zero when the file cannot be read. The flag is kept for the caller's
        /// signature; files are always opened for reading only.
        /// </summary>
        public static IntPtr pfsLoadFile(string filename, bool readOnly)
        {
            string[] lines;
            try
            {
                lines = File.ReadAllLines(filename);
            }
            catch (Exception)
            {
                return IntPtr.Zero;
            }

            IntPtr pfsFile = pfsCreate();
            foreach (var rawLine in lines)
            {
                string line = rawLine.TrimStart(' ');
                if (line.Length == 0)
                    continue;
                if (line[0] == '{')
                {
                    pfsAddSection(pfsFile, line.Substring(1));
                    continue;
                }
                if (line[0] == '}')
                {
                    pfsEndSection(pfsFile);
                    continue;
                }
                var fields = line.Split('\t');
                pfsAddKeyword(pfsFile, fields[0]);
                foreach (var field in fields.Skip(1))
                {
                    string value = field.Substring(2);
                    if (field[0] == 'i')
                        pfsAddInt(pfsFile, int.Parse(value, CultureInfo.InvariantCulture));
                    else if (field[0] == 'd')
                        pfsAddDouble(pfsFile, double.Parse(value, CultureInfo.InvariantCulture));
                    else
                        pfsAddString(pfsFile, value);
                }
            }
            return pfsFile;
        }

        public static IntPtr pfsTargetByNameNum(IntPtr pfsFile, string name, int number)
        {
            // A file is the root section that holds the targets.
            return pfsSectionByNameNum(pfsFile, name, number);
        }

        /// <summary>
        /// The number counts from 1 among the sections of that name; IntPtr.Zero when absent.
        /// </summary>
        public static IntPtr pfsSectionByNameNum(IntPtr parent, string name, int number)
        {
            var section = Get<Section>(parent);
            return section == null ? IntPtr.Zero : ChildByNameNum(section, name, number);
        }

        private static IntPtr ChildByNameNum(Section parent, string name, int number)
        {
            var child = parent.Items.OfType<Section>().Where(s => s.Name == name).Skip(number - 1).FirstOrDefault();
            return child == null ? IntPtr.Zero : NewHandle(child);
        }

        /// <summary>
        /// Parameter parameterNumber of the keywordNumber-th keyword of that name in the section,
        /// both counted from 1, converted to T; the default when either is absent.
        /// </summary>
        public static T pfsGetKeywordParam<T>(IntPtr section, string keyword, int keywordNumber, int parameterNumber, T defaultValue)
        {
            var owner = Get<Section>(section);
            var found = owner == null ? null : owner.Items.OfType<Keyword>().Where(k => k.Name == keyword).Skip(keywordNumber - 1).FirstOrDefault();
            if (found == null || parameterNumber < 1 || parameterNumber > found.Parameters.Count)
                return defaultValue;
            return (T)Convert.ChangeType(found.Parameters[parameterNumber - 1], typeof(T), CultureInfo.InvariantCulture);
        }
    }
}
