/*
 * File-system helpers: recursively gathering file paths into a VB Collection, and splitting or
 * rebuilding file names. The listing methods work as a pair: the single-directory entry wraps its
 * path in an array and hands it to the recursive walker. ReplaceFileExt builds on SplitFilename
 * and FormatPath. Most methods log exceptions through ErrorProcessor and return a fallback value
 * instead of throwing.
 */
using System;
using System.IO;
using Microsoft.VisualBasic;

namespace CalvaZa.Common
{
    public sealed class FileProcessor
    {
        #region 函数定义
        /// <summary>
        /// Walks depth-first: each directory's own files are added before its subdirectories are
        /// visited. Paths that do not exist are skipped silently. An exception ends only the
        /// current call's loop, so files already added stay in the collection and the caller goes
        /// on with its next directory.
        /// </summary>
        public static void sfGetFilesCollectionFromDirectorys(String[] strDirectory, ref Microsoft.VisualBasic.Collection FilesCollection)
        {
            // 取得目录下的文档  
            try
            {
                foreach (String strDir in strDirectory)
                {
                    if (Directory.Exists(strDir))
                    {
                        //取得目录下的所有文件
                        String[] files = Directory.GetFiles(strDir);
                        foreach (String file in files)
                        {
                            // 遍历目录下的所有文档  
                            FilesCollection.Add(file);
                        }

                        // 取得目录下所有的子目录  
                        String[] childDirectory = Directory.GetDirectories(strDir);

                        // 递归遍历   
                        sfGetFilesCollectionFromDirectorys(childDirectory, ref FilesCollection);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorProcessor.sfWriteErrorLog(ex, "");
            }

        }

        public static Microsoft.VisualBasic.Collection sfGetFilesFromSingleDirectory(string strDirectory)
        {
            // Stays null only if creating the collection throws; otherwise an empty directory
            // yields an empty collection.
            Microsoft.VisualBasic.Collection FilesCollection = null;
            try
            {
                FilesCollection = new Microsoft.VisualBasic.Collection();
                string[] strArr ={ strDirectory };
                sfGetFilesCollectionFromDirectorys(strArr, ref FilesCollection);
            }
            catch (Exception ex)
            {
                ErrorProcessor.sfWriteErrorLog(ex, "");
            }
            return FilesCollection;
        }


        //获得文件名扩展名

        public static string GetFileExtension(string sFileName)
        {
            string sResult = "";
            try
            {
                System.IO.FileInfo fi = new System.IO.FileInfo(sFileName);
                // Extension keeps the dot, so "report.pdf" gives ".PDF" and a name without an
                // extension gives "".
                sResult = fi.Extension.ToUpper();
            }
            catch (Exception ex)
            {
                ErrorProcessor.sfWriteErrorLog(ex, "");
            }
            return sResult;
        }

        /// <summary>
        /// Example: "C:\docs\a.txt" gives "C:\docs", "a.txt" and ".txt". On failure it returns
        /// false after logging.
        /// </summary>
        public static bool SplitFilename(string sFileName, ref string locPath, ref string locFilename, ref string locFileExt)
        {
            //拆分文件名成"路径(包括盘符)"，"文件名"，"扩展名"三部分

            bool bResult = false;
            try
            {
                System.IO.FileInfo fi = new System.IO.FileInfo(sFileName);
                locPath = fi.DirectoryName;
                locFilename = fi.Name;
                locFileExt = fi.Extension;
                bResult = true;
            }
            catch (Exception ex)
            {
                ErrorProcessor.sfWriteErrorLog(ex, "");
                bResult = false;
            }
            return bResult;

        }

        public static string ReplaceFileExt(string sFile, string sNewExt)
        {
            //替换文件拓展名

            string result;  //变量声明

            string locPath = "";
            string locFilename = "";
            string locFileExt = "";

            //拆分文件名
            SplitFilename(sFile, ref locPath, ref locFilename, ref locFileExt);
            // The new extension is expected without a dot, since one is added: "C:\docs\a.txt"
            // with "pdf" gives "C:\docs\a.pdf".
            result = FormatPath(locPath) + Path.GetFileNameWithoutExtension(locFilename) + "." + (sNewExt);

            return result;
        }

        //格式化路径

        public static string FormatPath(string sPath)
        {
            //格式化路径.
            //返回格式:"D:\Program Files\"
            //(若输入的路径没带"\"自动补上,带则不变)

            string result = "";  //变量声明
            // Needed because a root directory's name already ends in a backslash ("C:\"), while
            // others ("C:\docs") do not.
            if (sPath.EndsWith("\\") == false)
            {
                result = sPath + "\\";
            }
            else
            {
                result = sPath;
            }
            return result;

        }

        #endregion
    }
}
