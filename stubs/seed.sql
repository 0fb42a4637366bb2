-- Seed rows for the SQL Server stand-in: the corp and apps of stubs/corp.json (the enterprise WeChat stand-in's corp).
INSERT INTO [weixin_basic] ([CorpID], [agentSecret]) VALUES ('ww2d53cd650a876c06', 'stub-contacts-secret');
INSERT INTO [WeiXin_Agent] ([ID], [AgentID], [Secret], [Token], [EncodingAESKey])
VALUES (1, 1000002, 'stub-app-1000002-secret', 'stubToken1000002', 'D9EpOzjK1d8/FlSavJ9L8PxBrhLzyJGEe0hgYDPoxj8');
INSERT INTO [WeiXin_Agent] ([ID], [AgentID], [Secret], [Token], [EncodingAESKey])
VALUES (2, 1000003, 'stub-app-1000003-secret', 'stubToken1000003', 'K7PAhdkmgWIx8qj1o722VoThWkArvodn8ZYog83nWmk');
