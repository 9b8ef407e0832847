/*
 * Splits a SQL script into batches at lines that hold only GO, in any letter case, and drops
 * batches that contain nothing but blank lines and -- comments. The remaining batches are kept in
 * their original order and can be read by index, by count or by enumeration. All parsing happens
 * in the constructor, which passes each piece through CheckScript, so the list is complete once
 * construction ends.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace PeldaZo{
   public class BrideTraScript{
      private static readonly Regex goSplitRex = new Regex(@"^\s*GO\s*$", RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled);
      public List<string> _queries;

      public BrideTraScript(String scriptText){
         _queries = new List<string>();
         string[] queries = goSplitRex.Split(scriptText);
         string tempScript;
         foreach (string q in queries){
            tempScript = this.CheckScript(q);
            if(tempScript!=null){
               _queries.Add(tempScript);
            }
         }
      }

      public String CheckScript( String script ){
         bool isValid = false;
         string[] Lines = script.Split( '\n' );
         StringBuilder sb = new StringBuilder();

         if( Lines.Length > 0 )
            Lines[ 0 ] = Regex.Replace( Lines[ 0 ], "[^\\u0020-\\u007F]+(?<firstchar>[\\u0020-\\u007F])", "${firstchar}" );

         foreach( string line in Lines ){
            string l = line.Trim();
            if( l != string.Empty && !l.StartsWith( "--" ) )
               isValid = true;

            // Once the first line with content has been seen, every later line is kept, comment
            // lines included; the trailing \r of a CRLF line becomes a space.
            if( isValid )
               sb.AppendLine( line.Replace( '\r', ' ' ).Replace( '\n', ' ' ) );
         }

         if( isValid ){
            return sb.ToString();
         }else{
            return null;
         }
      }

      public Int32 QueryCount{
         get{ return _queries.Count;}
      }
      public String this[Int32 index]{
         get{return _queries[index];}
      }

      public string GetQuery( int index ){
         return _queries[ index ];
      }

      public IEnumerator<string> EnumerateQueries(){
         foreach( string q in _queries ){
            yield return q;
         }
      }

   }
}
