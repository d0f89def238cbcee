// Stand-in for the OpenID Connect sign-in service (the authority GroupIdentityProvider signs in with), built on the npm
// package oauth2-mock-server: discovery, authorize (signs the test user in at once), token (authorization_code with PKCE,
// refresh_token, client_credentials), userinfo and end_session on http://127.0.0.1:5090. Its hooks give the test user's
// claims to the tokens and to userinfo, and accept only the codes, refresh tokens and access tokens it handed out.
const issuerUrl = 'http://127.0.0.1:5090';
const user = {
  sub: '4f1d6a52-9c1e-4b57-a3f0-2c8e7d9b1a10',
  email: 'test.user@example.com',
  name: 'Test User',
  role: 'Installer.User',
  picture_xs: 'http://127.0.0.1:5080/icons/blank.png',
  picture_s: 'http://127.0.0.1:5080/icons/blank.png',
  picture_m: 'http://127.0.0.1:5080/icons/blank.png',
};

import('oauth2-mock-server').then(async ({ OAuth2Server }) => {
  const server = new OAuth2Server();
  const service = server.service;
  const codes = new Set();
  const refreshTokens = new Set();
  const accessTokens = new Set();

  service.on('beforeAuthorizeRedirect', (redirect) => codes.add(redirect.url.searchParams.get('code')));
  service.on('beforeTokenSigning', (token, req) => {
    if (req.body.grant_type === 'client_credentials') token.payload.sub = req.body.client_id;
    else Object.assign(token.payload, user);
  });
  service.on('beforeResponse', (response, req) => {
    const { grant_type: grantType, code, refresh_token: refreshToken } = req.body;
    if ((grantType === 'authorization_code' && !codes.delete(code))
      || (grantType === 'refresh_token' && !refreshTokens.delete(refreshToken))) {
      response.statusCode = 400;
      response.body = { error: 'invalid_grant' };
      return;
    }
    accessTokens.add(response.body.access_token);
    if (response.body.refresh_token) refreshTokens.add(response.body.refresh_token);
  });
  service.on('beforeUserinfo', (response, req) => {
    const token = (req.headers.authorization ?? '').replace(/^Bearer /i, '');
    if (accessTokens.has(token)) response.body = { ...user };
    else Object.assign(response, { statusCode: 401, body: { error: 'invalid_token' } });
  });

  await server.issuer.keys.generate('RS256');
  server.issuer.url = issuerUrl;
  await server.start(5090, '127.0.0.1');
  console.log(`sign-in stand-in listening on ${server.issuer.url}`);
});
