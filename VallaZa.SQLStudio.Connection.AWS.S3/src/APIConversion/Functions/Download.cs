/*
 * Implements a download function evaluated once per listed object. It reads the current record's
 * Key, resolves a local path, fetches the object from the record's bucket with the connection's S3
 * client and writes it to disk. It returns the written path; keys ending in '/' are skipped with
 * null.
 */
using Amazon.S3;
using Amazon.S3.Model;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VallaZa.SQLStudio.SQLParser;

namespace VallaZa.SQLStudio.Connection.AWS.S3.APIConversion.Functions
{
    public class Download : IExpression
    {

        private List<IExpression> args = new List<IExpression>();

        public void AddArgument(IExpression arg)
        {
            args.Add(arg);
        }

        public async Task<object> Evaluate(IStatementContext context, VariableType? RequestedType)
        {
            S3ConnectionDetails cd = (ApplicationData.Instance.ViewModel.IConnect.IConnectionString as S3ConnectionDetails);
            AmazonS3Client client = cd.GetS3Client();

            // The default target is the temp folder; exactly one argument replaces it.
            string path = System.IO.Path.GetTempPath();
            string key = context.ContextOf.Value("", "Key", false).ToString();
            if(key[key.Length-1] == '/')
            {
                return null;
            }

            if (args.Count == 1)
            {
                path = (await args[0].Evaluate(context, VariableType.String)).ToString();
            }

            // A path without an extension is treated as a folder, and the key's subfolders are
            // rebuilt beneath it: folder C:\out with key a/b.txt gives C:\out\a\b.txt. A path with
            // an extension is used as the file name itself.
            if (!System.IO.Path.HasExtension(path))
            {
                // An empty folder argument is checked against the current directory.
                string baseFolder = string.IsNullOrEmpty(path) ? "." : path;
                path = System.IO.Path.Combine(path, key.Replace('/', System.IO.Path.DirectorySeparatorChar));
                if (!IsInsideFolder(baseFolder, path))
                {
                    throw new InfoException(string.Format("Key [{0}] does not resolve to a location inside the target folder", key));
                }
            }

            if(!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(path)))
                System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));

            using var obj = await client.GetObjectAsync(context.ContextOf.Source.Name, key, context.DocumentContext.CancellationToken);
            // Append is false, so an existing file at the path is overwritten.
            await obj.WriteResponseStreamToFileAsync(path,false, context.DocumentContext.CancellationToken);

            return path;
        }

        /// <summary>
        /// Normalises the folder to a full path ending in one separator before the prefix test, so
        /// C:\out accepts C:\out\x but not C:\outside\x; the comparison ignores case.
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, string candidate)
        {
            string root = System.IO.Path.GetFullPath(baseFolder).TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
            string full = System.IO.Path.GetFullPath(candidate);
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }
    }
}
