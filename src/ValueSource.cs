/*
 * A value source holding a float that callers set directly. The implicit conversion lets a plain
 * float stand in for one.
 */
namespace TE
{
	public class ValueSource : AbstractValueSource
	{
		public ValueSource() : base()
		{
		}
		
		public ValueSource(float value) : base()
		{
			Value = value;
		}
		
		public void SetValue(float value)
		{
			Value = value;
		}
		
		public static implicit operator ValueSource(float value)
		{
			return new ValueSource(value);
		}
	}
	
}
