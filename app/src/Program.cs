/*
 * Connects to a remote Advantage database, runs one query for up to ten MWPAT rows, and prints
 * either the returned error message or a fixed success line.
 */
using System;

using Valnotia;
using Valnotia.Systems;
using Valnotia.Systems.Advantage;

namespace app {
    class Program {
        static void Main(string[] args)
        {
            AdvantageCredential credential = new AdvantageCredential(
                 "\\\\dbserver.example\\medidata\\Sample Practice LLC\\mwddf.add",
                 "user",
                 "password",
                 AdvantageCredential.ServerType.Remote
             );

            // The query below runs through the handle that DB.Create builds from this credential.
            DB db = DB.Create(credential);

            DBRetVal ret = db.FillDataTable("Select Top 10 * FROM MWPAT");

            if (!ret.IsValid)
            {
                Console.WriteLine(ret.ErrorMsg);
            }
            else {
                Console.WriteLine("Fetched successfully");
            }

        }
    }
}
