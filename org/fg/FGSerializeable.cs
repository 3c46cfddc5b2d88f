namespace org.fg
{
	/// <summary>Obiekt przesylany przez ORB: sam zapisuje i odczytuje swoje pola.</summary>
	public interface FGSerializeable
	{
		void writeObject(Serializer ser);

		void readObject(Deserializer des);
	}

	/// <summary>Nazwa polecenia klienta; tylko opis, SimpleORB wywoluje metode po jej nazwie.</summary>
	[System.AttributeUsage(System.AttributeTargets.Method)]
	public class FGCommandAttribute : System.Attribute
	{
		public string Name;

		public FGCommandAttribute(string name)
		{
			Name = name;
		}
	}
}
