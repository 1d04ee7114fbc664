namespace SQ
{
	// The maker's accessor: SQ.API.X reaches the fields of the SQ_API_Instance held by JALRERA.API.
	public static class API
	{
		public static SQ_API_USER USER { get { return JALRERA.API.USER; } }
		public static SQ_API_APP APP { get { return JALRERA.API.APP; } }
		public static SQ_API_GAME GAME { get { return JALRERA.API.GAME; } }
		public static SQ_API_SHOP SHOP { get { return JALRERA.API.SHOP; } }
		public static SQ_API_EventManager EventManager { get { return JALRERA.API.EventManager; } }
		public static SQ_API_Infos Infos { get { return JALRERA.API.Infos; } }
		public static SQ_API_Network Network { get { return JALRERA.API.Network; } }
	}
}
