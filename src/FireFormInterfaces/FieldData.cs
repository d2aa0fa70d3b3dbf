namespace FireFormInterfaces
{
	/// <summary>
	/// The value of one form field of a template.
	/// </summary>
	public class FieldData
	{
		public string Name { get; set; } = string.Empty;

		public string Value { get; set; } = string.Empty;

		public FieldData Clone()
		{
			return (FieldData)MemberwiseClone();
		}
	}
}
