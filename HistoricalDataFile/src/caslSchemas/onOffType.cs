using System;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Diagnostics;

namespace caslSchemas
{
   [System.SerializableAttribute()]
   [System.Xml.Serialization.XmlTypeAttribute(Namespace = "schemas-hp-com.casl")]
   public enum onOffType
   {
      On,
      Off
   }
}
