/*
 * Uploads one local file to an S3 bucket as a SQL-style INSERT. The constructor parses an INTO
 * table and a SET clause that understands a FILE function, and Execute reads the FILE and KEY
 * assignments from it. The FILE expression gives a local path, the KEY expression gives the object
 * key, and a single PutObject call sends the file to the named bucket and reports the returned
 * ETag.
 */
using Amazon.S3;
using Amazon.S3.Model;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.IO;
using System.Linq;
using System.Security.Policy;
using System.Threading.Tasks;
using System.Windows.Documents;
using VallaZa.SQLStudio.SQLParser;

namespace VallaZa.SQLStudio.Connection.AWS.S3.APIConversion.Commands
{
    public class Insert : SQLParser.IStatement
    {
        protected readonly VallaZa.SQLStudio.SQLParser.ParseEngine engine;

        public Insert(List<string> tokens)
        {
            // Removes the INSERT keyword from the caller's list in place, so the list must not be
            // empty.
            tokens.RemoveAt(0); //Remove INSERT
            engine = new SQLParser.ParseEngine();
            engine.AddStep(new SQLParser.Commands.Clauses.EntityNameClauseParser("INTO", SQLParser.JoinTypes.None));
            engine.AddStep(new SQLParser.Commands.Clauses.SetClauseParser(new[] { new SQLParser.ExpressionFunction<Functions.File>("FILE",2) }));
            engine.Parse(tokens);
        }

        public async Task Execute(SQLParser.IStatementContext context)
        {
            SQLParser.SourceTable source = engine.Parser<SQLParser.Commands.Clauses.EntityNameClauseParser>().Source;
            SQLParser.Commands.Clauses.SetClauseParser set = engine.Parser<SQLParser.Commands.Clauses.SetClauseParser>();
            SQLParser.AttributeAssignmentToken file = set.Tokens.FirstOrDefault(s => s.Attribute.Is("file"));
            SQLParser.AttributeAssignmentToken key = set.Tokens.FirstOrDefault(s => s.Attribute.Is("key"));
            // Both assignments must be present with a value before any S3 client is created;
            // otherwise an InfoException ends the statement.
            if (file == null || file.Value == null)
                throw new InfoException("INSERT requires a FILE");
            if ( key == null || key.Value == null)
                throw new InfoException("INSERT requires a KEY");

            S3ConnectionDetails connectionDetails = ApplicationData.Instance.ViewModel.IConnect.IConnectionString as S3ConnectionDetails;
            AmazonS3Client client = connectionDetails.GetS3Client();

            PutObjectRequest put = new PutObjectRequest();
            put.BucketName = source.Name;
            // The FILE value is evaluated first, and Path() is then read from that same object.
            await file.Value.Evaluate(context);
            put.FilePath = await (file.Value as Functions.File).Path();
            // A KEY that evaluates to null leaves Key null here instead of throwing.
            put.Key = (await key.Value.Evaluate(context))?.ToString();
            PutObjectResponse response = await client.PutObjectAsync(put, context.DocumentContext.CancellationToken);
            context.DocumentContext.InfoMessage($"Object Uploaded ({response.ETag})");
        }
    }
}
