namespace Epic.OnlineServices.UserInfo
{
	/// <param name="data">A structure containing the output data</param>
	/// <summary>
	/// Function prototype definition for callbacks passed to <see cref="UserInfoInterface.QueryUserInfoByDisplayName" />
	/// </summary>
	public delegate void OnQueryUserInfoByDisplayNameCallback(QueryUserInfoByDisplayNameCallbackInfo data);

	/// <param name="data">A structure containing the output data</param>
	/// <summary>
	/// Function prototype definition for callbacks passed to <see cref="UserInfoInterface.QueryUserInfo" />
	/// </summary>
	public delegate void OnQueryUserInfoCallback(QueryUserInfoCallbackInfo data);
}
