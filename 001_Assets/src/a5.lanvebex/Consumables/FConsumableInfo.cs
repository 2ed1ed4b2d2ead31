/*
 * Holds a consumable's paid and free amounts and copies them to and from attributes of an XML
 * element; Load passes each current value to GetAttrib along with the attribute name.
 */
using System.Xml;

public class FConsumableInfo
{
	#region Constructor Finalizer

	public FConsumableInfo()
	{
		return;
	}

	#endregion
	#region Public Members

	public int Amount { get; set; }
	public int FreeAmount { get; set; }

	public void Save(XmlElement root)
    {
        root.AddAttribute("Amount", this.Amount);
        root.AddAttribute("FreeAmount", this.FreeAmount);
	}

	public void Load(XmlElement root)
    {
        this.Amount = root.GetAttrib("Amount", this.Amount);
        this.FreeAmount = root.GetAttrib("FreeAmount", this.FreeAmount);
    }

    #endregion
}
