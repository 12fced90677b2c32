/*
 * Wraps XmlSerializer so any type T can be turned into XML and back, through strings, through an
 * XmlWriter or XmlReader the caller supplies, or through files. Every overload builds a new
 * XmlSerializer for T, adding extraTypes when given so objects whose runtime type derives from the
 * declared type can be written and read. The file methods go through the writer and reader
 * overloads: SaveAs opens an indented XmlWriter on the target path and calls Serialize, and Open
 * opens an XmlReader and calls Deserialize. The shorter SaveAs and Open overloads fill in UTF-8
 * and null extraTypes and end in the full versions.
 */
namespace ZennoLix.Sign.Model.Playloops
{
    using System;
    using System.IO;
    using System.Text;
    using System.Xml;
    using System.Xml.Serialization;

    /// <summary>
    /// 表示實現資料序列化與反序列化的類別
    /// </summary>
    public class GenericSerializer
    {
        /// <summary>
        /// 序列化至字串
        /// </summary>
        /// <typeparam name="T">物件類型</typeparam>
        /// <param name="obj">物件</param>
        /// <returns>字串</returns>
        public static string Serialize<T>(T obj)
        {
            // The writer is declared outside the try so the finally block can close it whether
            // serialization returns or throws.
            XmlSerializer serializer = null;
            StringWriter xmlWriter = null;

            try
            {
                serializer = new XmlSerializer(typeof(T));
                // StringWriter reports UTF-16 as its encoding, so the returned text carries an XML
                // declaration naming utf-16, however the string is stored later.
                xmlWriter = new StringWriter();
                serializer.Serialize(xmlWriter, obj);
                xmlWriter.Flush();
                return xmlWriter.ToString();
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                if (xmlWriter != null)
                {
                    xmlWriter.Close();
                    xmlWriter.Dispose();
                }
            }
        }

        /// <summary>
        /// 序列化至字串
        /// </summary>
        /// <typeparam name="T">物件類型</typeparam>
        /// <param name="obj">物件</param>
        /// <param name="extraTypes">額外的類型</param>
        /// <returns>字串</returns>
        public static string Serialize<T>(T obj, Type[] extraTypes)
        {
            // Same steps as the single-argument overload; extraTypes lets the serializer accept
            // objects whose runtime type derives from T, writing them with an xsi:type attribute.
            XmlSerializer serializer = null;
            StringWriter xmlWriter = null;

            try
            {
                serializer = new XmlSerializer(typeof(T), extraTypes);
                xmlWriter = new StringWriter();
                serializer.Serialize(xmlWriter, obj);
                xmlWriter.Flush();
                return xmlWriter.ToString();
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                if (xmlWriter != null)
                {
                    xmlWriter.Close();
                    xmlWriter.Dispose();
                }
            }
        }

        /// <summary>
        /// 序列化至XML writer
        /// </summary>
        /// <typeparam name="T">物件類型</typeparam>
        /// <param name="obj">物件</param>
        /// <param name="writer">Xml writer</param>
        public static void Serialize<T>(T obj, XmlWriter writer)
        {
            // The writer belongs to the caller and is neither flushed nor closed here, so the
            // output lands wherever the writer is positioned; Playloop.WriteXml relies on this to
            // nest the item list inside its own element.
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            serializer.Serialize(writer, obj);
        }

        /// <summary>
        /// 序列化至XML writer
        /// </summary>
        /// <typeparam name="T">物件類型</typeparam>
        /// <param name="obj">物件</param>
        /// <param name="writer">Xml writer</param>
        /// <param name="extraTypes">額外的類型</param>
        public static void Serialize<T>(T obj, XmlWriter writer, Type[] extraTypes)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T), extraTypes);
            serializer.Serialize(writer, obj);
        }

        /// <summary>
        /// 反序列化至物件
        /// </summary>
        /// <typeparam name="T">物件類型</typeparam>
        /// <param name="reader">Xml reader</param>
        /// <returns>物件</returns>
        public static T Deserialize<T>(XmlReader reader)
        {
            // Reads one element starting at the reader's current position and casts it to T;
            // Playloop.ReadXml uses this to read the list inside its Items element.
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            return (T)serializer.Deserialize(reader);
        }

        /// <summary>
        /// 反序列化至物件
        /// </summary>
        /// <typeparam name="T">物件類型</typeparam>
        /// <param name="reader">Xml reader</param>
        /// <param name="extraTypes">額外的類型</param>
        /// <returns>物件</returns>
        public static T Deserialize<T>(XmlReader reader, Type[] extraTypes)
        {
            // extraTypes must cover every derived type named by an xsi:type in the input, or the
            // serializer cannot map that element and deserialization fails.
            XmlSerializer serializer = new XmlSerializer(typeof(T), extraTypes);
            return (T)serializer.Deserialize(reader);
        }

        /// <summary>
        /// 反序列化至物件
        /// </summary>
        /// <typeparam name="T">物件類型</typeparam>
        /// <param name="XML">data</param>
        /// <returns>物件</returns>
        public static T Deserialize<T>(string XML)
        {
            // Only null and the empty string short-circuit to default(T), which is null for
            // reference types; text that is only whitespace still reaches the serializer.
            if (XML == null || XML == string.Empty)
            {
                return default(T);
            }

            XmlSerializer serializer = null;
            StringReader xmlReader = null;
            try
            {
                serializer = new XmlSerializer(typeof(T));
                xmlReader = new StringReader(XML);

                return (T)serializer.Deserialize(xmlReader);
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                if (xmlReader != null)
                {
                    xmlReader.Close();
                    xmlReader.Dispose();
                }
            }
        }

        /// <summary>
        /// 反序列化至物件
        /// </summary>
        /// <typeparam name="T">物件類型</typeparam>
        /// <param name="XML">data</param>
        /// <param name="extraTypes">額外的類型</param>
        /// <returns>物件</returns>
        public static T Deserialize<T>(string XML, Type[] extraTypes)
        {
            // Same guard as the overload without extraTypes.
            if (XML == null || XML == string.Empty)
            {
                return default(T);
            }

            XmlSerializer serializer = null;
            StringReader xmlReader = null;
            try
            {
                serializer = new XmlSerializer(typeof(T), extraTypes);
                xmlReader = new StringReader(XML);

                return (T)serializer.Deserialize(xmlReader);
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                if (xmlReader != null)
                {
                    xmlReader.Close();
                    xmlReader.Dispose();
                }
            }
        }

        /// <summary>
        /// 序列化至檔案
        /// </summary>
        /// <typeparam name="T">物件類型</typeparam>
        /// <param name="Obj">物件</param>
        /// <param name="FileName">檔案名稱包含路徑</param>
        /// <param name="encoding">文字編碼類型</param>
        /// <param name="extraTypes">額外的類型</param>
        public static void SaveAs<T>(T Obj, string FileName, Encoding encoding, Type[] extraTypes)
        {
            // An existing file is deleted before anything is written, so if serialization then
            // fails, the old file is already gone.
            if (File.Exists(FileName))
            {
                File.Delete(FileName);
            }

            // The target directory is created on demand, including missing parent folders.
            DirectoryInfo dir = new DirectoryInfo(Path.GetDirectoryName(FileName));
            if (!dir.Exists)
            {
                dir.Create();
            }

            XmlDocument document = new XmlDocument();
            XmlWriterSettings xmlSettings = new XmlWriterSettings();
            xmlSettings.Indent = true;
            xmlSettings.Encoding = encoding;
            // CloseOutput makes disposing the writer also close the file stream it opened.
            xmlSettings.CloseOutput = true;
            // With CheckCharacters off, characters outside the XML character range are written
            // without an exception; Open turns the same check off so such files can be read back.
            xmlSettings.CheckCharacters = false;
            using (XmlWriter xmlWriter = XmlWriter.Create(FileName, xmlSettings))
            {
                // A null extraTypes selects the overload that builds the serializer from T alone.
                if (extraTypes != null)
                {
                    GenericSerializer.Serialize(Obj, xmlWriter, extraTypes);
                }
                else
                {
                    GenericSerializer.Serialize(Obj, xmlWriter);
                }

                xmlWriter.Flush();

                document.Save(xmlWriter);
            }
        }

        /// <summary>
        /// 序列化至檔案
        /// </summary>
        /// <typeparam name="T">物件類型</typeparam>
        /// <param name="Obj">物件</param>
        /// <param name="FileName">檔案名稱包含路徑</param>
        /// <param name="extraTypes">額外的類型</param>
        public static void SaveAs<T>(T Obj, string FileName, Type[] extraTypes)
        {
            // UTF-8 is the default encoding; extraTypes pass through unchanged.
            GenericSerializer.SaveAs<T>(Obj, FileName, Encoding.UTF8, extraTypes);
        }

        /// <summary>
        /// 序列化至檔案
        /// </summary>
        /// <typeparam name="T">物件類型</typeparam>
        /// <param name="Obj">物件</param>
        /// <param name="FileName">檔案名稱包含路徑</param>
        /// <param name="encoding">文字編碼類型</param>
        public static void SaveAs<T>(T Obj, string FileName, Encoding encoding)
        {
            // Null extraTypes makes the full overload use the plain Serialize call.
            GenericSerializer.SaveAs<T>(Obj, FileName, encoding, null);
        }

        /// <summary>
        /// 序列化至檔案
        /// </summary>
        /// <typeparam name="T">物件類型</typeparam>
        /// <param name="Obj">物件</param>
        /// <param name="FileName">檔案名稱包含路徑</param>
        public static void SaveAs<T>(T Obj, string FileName)
        {
            // Goes through the encoding overload, which then calls the full SaveAs with null
            // extraTypes.
            GenericSerializer.SaveAs<T>(Obj, FileName, Encoding.UTF8);
        }

        /// <summary>
        /// 反序列化自檔案
        /// </summary>
        /// <typeparam name="T">物件類型</typeparam>
        /// <param name="FileName">檔案名稱包含路徑</param>
        /// <param name="extraTypes">額外的類型</param>
        /// <returns>物件</returns>
        public static T Open<T>(string FileName, Type[] extraTypes)
        {
            // Stays default(T) when the file does not exist, so a missing file gives null for
            // reference types instead of an exception.
            T obj = default(T);
            if (File.Exists(FileName))
            {
                XmlReaderSettings settings = new XmlReaderSettings();
                // CloseInput makes disposing the reader also close the file it opened.
                settings.CloseInput = true;
                settings.CheckCharacters = false;
                using (XmlReader reader = XmlReader.Create(FileName, settings))
                {
                    reader.ReadOuterXml();
                    if (extraTypes != null)
                    {
                        obj = Deserialize<T>(reader, extraTypes);
                    }
                    else
                    {
                        obj = Deserialize<T>(reader);
                    }
                }
            }
            return obj;
        }

        /// <summary>
        /// 反序列化自檔案
        /// </summary>
        /// <typeparam name="T">物件類型</typeparam>
        /// <param name="FileName">檔案名稱包含路徑</param>
        /// <returns>物件</returns>
        public static T Open<T>(string FileName)
        {
            // Null extraTypes makes Open use the plain Deserialize overload.
            return GenericSerializer.Open<T>(FileName, null);
        }
    }
}
