/*
 * Lets property editors turn a string into a DynamicValue and turn it back into its Source text.
 */
namespace TE {
	using System;
	using System.ComponentModel;
	using System.Drawing.Design;
	using System.Globalization;

	public class DynamicValueTypeConverter : StringConverter {

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) {
			return new DynamicValue((string)value);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType) {
			// Returns Source whatever destinationType asks for, so a null source comes back as "".
			return ((DynamicValue)value).Source;
		}

		/// <summary>
		/// Every source and destination type is reported as convertible.
		/// </summary>
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) {
			return true;
		}

		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType) {
			return true;
		}
	
	
	}
	
}
