using System.Text;

namespace PelviVio
{
	/// <summary>
	/// The JSON null. There is one shared instance; it reads as a null string.
	/// </summary>
	public sealed class JsonNull : JsonElement
	{
		public static readonly JsonNull Instance = new JsonNull();

		private JsonNull()
		{
		}

		public override string AsString()
		{
			return null;
		}

		public override JsonElement DeepCopy()
		{
			return this;
		}

		internal override void Append(StringBuilder builder)
		{
			builder.Append("null");
		}
	}
}
