namespace ZalvaVo.DoubleFace.Server
{
	/// <summary>
	/// The server's answer to a Message: its code is an eResponseCode, and it goes on the wire as a Message does.
	/// </summary>
	public class Answer : Message
	{
		/// <summary>
		/// The code is stored in the short CommandCode, so every eResponseCode value must fit in a
		/// short.
		/// </summary>
		public Answer(eResponseCode code)
		{
			eCode = code;
		}

		public Answer(string text) : base(text)
		{
		}

		public eResponseCode eCode
		{
			get { return (eResponseCode)CommandCode; }
			set { CommandCode = (short)value; }
		}
	}
}
