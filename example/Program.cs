/*
 * Logs on with command-line arguments, checks in the file named by args[5] under the structure
 * CreateStructure returns, then prints that structure's children and the fetched document; a
 * refused logon exits with 1.
 */
using System;
using Belveza.DMS.ObjectLibrary;

// args must hold at least six entries, and int.Parse throws a FormatException if args[1] is not an
// integer.
DmsConnection connection = new DmsConnection(args[0], int.Parse(args[1]), args[2]);
DmsResponseCodes code = connection.LogonUser(args[3], args[4]);
if (code != DmsResponseCodes.NoError)
{
	Console.WriteLine("Logon refused: " + code);
	return 1;
}

DmsDocument document = new DmsDocument();
document.ParentID = connection.CreateStructure("Examples", "Inbox");
connection.CheckIn(document, args[5]);
DmsObjectTable children = connection.EnumChildren(document.ParentID);
for (int i = 0; i < children.Count; i++)
	Console.WriteLine(children[i].ObjectID + "\t" + children[i].Short + "\t" + children[i].Type);
Console.WriteLine(connection.GetDocument(document.ID, document.DocumentID));
return 0;
