/*
 * Clears attributes such as read-only and hidden from a whole folder tree so its contents can be
 * deleted or overwritten. Failure is reported through the return value and the error text instead
 * of an exception.
 */
using System;
using System.IO;

namespace iwb.OpenSTAGE.Common
{
    /// <summary>
    /// 共通の関数群。
    /// </summary>
    public static class Functions
    {
        /// <summary>
        /// フォルダ配下のファイルとフォルダの属性を通常に戻し、削除できるようにします。
        /// </summary>
        /// <param name="dir">対象フォルダ</param>
        /// <param name="error">失敗時の理由</param>
        /// <returns>成功した場合 true</returns>
        public static bool SetDirAttributesNORMAL(string dir, ref string error)
        {
            try
            {
                DirectoryInfo root = new DirectoryInfo(dir);
                root.Attributes = FileAttributes.Normal;
                foreach (FileSystemInfo info in root.GetFileSystemInfos("*", SearchOption.AllDirectories))
                {
                    // Folders keep only the Directory flag and files get Normal, which drops every
                    // other attribute. Items handled before a failure keep their new attributes.
                    info.Attributes = info is DirectoryInfo ? FileAttributes.Directory : FileAttributes.Normal;
                }
                return true;
            }
            catch (Exception ex)
            {
                // error is written only on failure; on success the caller's value is left as it
                // was.
                error = ex.Message;
                return false;
            }
        }
    }
}
