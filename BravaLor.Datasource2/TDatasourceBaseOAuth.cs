using System;
using Newtonsoft.Json.Linq;

namespace BravaLor.Datasource2
{
    /// <summary>
    /// Base of the plug-ins that reach their product with OAuth tokens. The settings carry AccessToken and
    /// RefreshToken; InitializeDatasource gets a fresh access token with GetTokens(mRefreshToken) (the
    /// stored access token is used as it is when there is no refresh token), and the run fails when there
    /// is none.
    /// </summary>
    public abstract class TDatasourceBaseOAuth : TDatasourceBase
    {
        protected string mAccessToken = "";
        protected string mRefreshToken = "";

        /// <summary>Exchanges the refresh token, sets mAccessToken and mRefreshToken, returns the access token ("" for none).</summary>
        protected abstract string GetTokens(string aRefreshToken);

        /// <summary>The product's name as shown to the user (max 20 characters).</summary>
        protected abstract string DatasourceCaption();

        protected override void InitializeDatasource(string aJsonDatasourceSettings, bool aFullImport)
        {
            base.InitializeDatasource(aJsonDatasourceSettings, aFullImport);

            JObject lSettings = string.IsNullOrEmpty(aJsonDatasourceSettings) ? new JObject() : JObject.Parse(aJsonDatasourceSettings);
            mAccessToken = (string)lSettings.GetValue("AccessToken", StringComparison.OrdinalIgnoreCase) ?? "";
            mRefreshToken = (string)lSettings.GetValue("RefreshToken", StringComparison.OrdinalIgnoreCase) ?? "";

            if (!string.IsNullOrEmpty(mRefreshToken))
            {
                mAccessToken = GetTokens(mRefreshToken) ?? "";
            }
            if (string.IsNullOrEmpty(mAccessToken))
            {
                LogErrorAndThrow(DatasourceCaption() + ": no access token. Sign in to " + DatasourceCaption() + " again.");
            }
        }
    }
}
