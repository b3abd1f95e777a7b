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
   [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "schemas-hp-com.casl")]
   [System.Xml.Serialization.XmlRootAttribute(Namespace = "schemas-hp-com.casl", IsNullable = false)]
   public class SetWirelessStateInput
   {

      private SetWirelessStateInputInput inputField;

      public SetWirelessStateInputInput Input
      {
         get
         {
            return this.inputField;
         }
         set
         {
            this.inputField = value;
         }
      }
   }

   [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
   [System.SerializableAttribute()]
   [System.Diagnostics.DebuggerStepThroughAttribute()]
   [System.ComponentModel.DesignerCategoryAttribute("code")]
   [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "schemas-hp-com.casl")]
   public class SetWirelessStateInputInput
   {

      private SetWirelessStateInputInputData dataField;

      public SetWirelessStateInputInputData Data
      {
         get
         {
            return this.dataField;
         }
         set
         {
            this.dataField = value;
         }
      }
   }

   [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
   [System.SerializableAttribute()]
   [System.Diagnostics.DebuggerStepThroughAttribute()]
   [System.ComponentModel.DesignerCategoryAttribute("code")]
   [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "schemas-hp-com.casl")]
   public class SetWirelessStateInputInputData
   {

      private byte powerSourceField;

      private onOffType requestedStateField;

      public byte PowerSource
      {
         get
         {
            return this.powerSourceField;
         }
         set
         {
            this.powerSourceField = value;
         }
      }

      public onOffType RequestedState
      {
         get
         {
            return this.requestedStateField;
         }
         set
         {
            this.requestedStateField = value;
         }
      }
   }
}
