using System;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Diagnostics;

namespace caslSchemas
{
   [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
   [System.SerializableAttribute()]
   [System.Diagnostics.DebuggerStepThroughAttribute()]
   [System.ComponentModel.DesignerCategoryAttribute("code")]
   [System.Xml.Serialization.XmlTypeAttribute(Namespace = "schemas-hp-com.casl")]
   public class caslResult
   {

      private byte[] codeField;

      private string messageField;

      [System.Xml.Serialization.XmlElementAttribute(DataType = "hexBinary")]
      public byte[] Code
      {
         get
         {
            return this.codeField;
         }
         set
         {
            this.codeField = value;
         }
      }

      public string Message
      {
         get
         {
            return this.messageField;
         }
         set
         {
            this.messageField = value;
         }
      }
   }
}
