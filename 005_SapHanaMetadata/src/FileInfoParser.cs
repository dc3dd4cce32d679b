using System;
using SapHana.Metadata;
namespace SapHana.Metadata
{    // Utilities for processing the data got from the
     // Ftp session command replies.
     internal sealed class FileInfoParser
    {
        // names of the fields expected in the reply, in order
        private string[] fieldNames;
        // the field layout as given
        private string mlstCommandGen;
        
        private bool yes = false;
        // the actual size of the file in the reply
        private long endSize;
        // remote time stamp in the reply
        private string remoteTimeStamp= "";
        // remote file name of the reply
        private string remoteFile = "";
        
        /// <summary>
        /// Construct and initialize the parser with the expected field layout. 
        /// </summary>
        internal FileInfoParser(string gen)
        {
            Parse(gen);
        }
        
        public string GetSource()
        {
            return mlstCommandGen;
        }

        public void Parse(string gen)
        {
		    ObjectList list = new ObjectList();
                
            // Both spaces and semicolons separate fields, so the layout and the reply must use the
            // same tokens.
            PathSplitter2 tbTk = new PathSplitter2(gen," ;");
		    while(tbTk.u())
            {
                string Tk = tbTk.v();
			    Tk = Tk.Trim();
                list.Add(Tk);
            }
            
            // The field order here sets how ReadHeaders matches reply values by position.
            fieldNames = (string[])(object)list.ToArray(typeof(string));
            mlstCommandGen = gen; //Save as is
        }

        public bool IsComplete()
        {
            return yes;
        }
        
        // get the actual size 
        public long FileSize()
        {
            return endSize;
        }
        
        public string FileTimes()
        {
            return remoteTimeStamp;
        }
        
        public string FileName()
        {
            return remoteFile;
        }
        
        // Works on the premise that the number of tokens passed, and those in reply
        // match, & in order.
        public void ReadHeaders(string reply)
        {
		    PathSplitter2 tokens = new PathSplitter2(reply," ;");

		    // Extra reply tokens or extra fields are ignored, and a value sits under the field at
		    // the same index.
		    for (int i = 0; i < this.fieldNames.Length && tokens.u(); i++)
		    {
			    string value = tokens.v();
			    string field = fieldNames[i];
			
			    // Fields whose names match none of the known ones are skipped, but their tokens
			    // are still consumed.
			    if (StringUtil2.Kh( field, "filename"))
			    {		
				    remoteFile = value;
			    }
			    else if (StringUtil2.Kh( field, "filetime"))
			    {
                    // Several time fields are joined with single spaces, in reply order, and the
                    // result builds up across calls.
                    if (remoteTimeStamp.Length > 0)
                        remoteTimeStamp += " ";
                    remoteTimeStamp += value;	// Additive time stamp
			    }
			    else
			    if (StringUtil2.Kh( field, "filesize"))
			    {
				    // A value that is not a number makes long.Parse throw, and the exception goes
				    // to the caller.
				    endSize = long.Parse(value);
			    }
		    }

        }
    }
}
