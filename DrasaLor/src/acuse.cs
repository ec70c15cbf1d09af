[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.7.2612.0")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
[System.Xml.Serialization.XmlRootAttribute("Acuse", Namespace="", IsNullable=false)]
public partial class AcuseCancelacion {
    
    private datosCanceladosType datosCancelados;

    private System.DateTime fechaField;

    private string rfcEmisorField;

    private string selloField;

    private string folioField;
    
    [System.Xml.Serialization.XmlElementAttribute("DatosCancelado")]
    public datosCanceladosType DatosCancelados {
        get {
            return this.datosCancelados;
        }
        set {
            this.datosCancelados = value;
        }
    }

	[System.Xml.Serialization.XmlAttributeAttribute()]
	public System.DateTime Fecha {
        get {
            return this.fechaField;
        }
        set {
            this.fechaField = value;
        }
    }

	[System.Xml.Serialization.XmlAttributeAttribute()]
	public string RfcEmisor {
        get {
            return this.rfcEmisorField;
        }
        set {
            this.rfcEmisorField = value;
        }
    }

	[System.Xml.Serialization.XmlAttributeAttribute()]
	public string Sello {
        get {
            return this.selloField;
        }
        set {
            this.selloField = value;
        }
    }

	[System.Xml.Serialization.XmlAttributeAttribute()]
	public string Folio {
		get {
			return this.folioField;
		}
		set {
			this.folioField = value;
		}
	}
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.7.2612.0")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
public partial class datosCanceladosType {
    
	private cancelado[] canceladoField;

	private System.DateTime fechaField;

	private string estatusField;

	[System.Xml.Serialization.XmlElementAttribute("Cancelado")]
	public cancelado[] Cancelado {
        get {
            return this.canceladoField;
        }
        set {
            this.canceladoField = value;
        }
    }

    [System.Xml.Serialization.XmlAttributeAttribute()]
    public System.DateTime Fecha {
        get {
            return this.fechaField;
        }
        set {
            this.fechaField = value;
        }
    }

	[System.Xml.Serialization.XmlAttributeAttribute()]
	public string Estatus {
		get {
			return this.estatusField;
		}
		set {
			this.estatusField = value;
		}
	}
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.7.2612.0")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
public partial class cancelado {
    
    private ActionType actionField;

    private string uUIDField;

    [System.Xml.Serialization.XmlAttributeAttribute()]
    public ActionType action {
        get {
            return this.actionField;
        }
        set {
            this.actionField = value;
        }
    }

    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string UUID {
        get {
            return this.uUIDField;
        }
        set {
            this.uUIDField = value;
        }
    }
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.7.2612.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
public enum ActionType {
    
    cancelar,
}
