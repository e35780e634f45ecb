// Stand-in of the Wwise sound engine: the result of its calls. The stand-in answers success.
public enum AKRESULT
{
	AK_Success = 1
}
