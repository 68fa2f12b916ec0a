namespace PelviVio
{
	/// <summary>
	/// A type that writes itself to a JsonObject and reads itself back from one.
	/// </summary>
	public interface IJsonSerializable
	{
		void FromJsonObject(JsonObject obj);

		JsonObject ToJsonObject();
	}
}
