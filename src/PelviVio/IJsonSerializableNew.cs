namespace PelviVio
{
	/// <summary>
	/// Like IJsonSerializable, but the value may be any kind of element, not only an object.
	/// </summary>
	public interface IJsonSerializableNew
	{
		void FromJsonElement(JsonElement element);

		JsonElement ToJsonElement();
	}
}
