-- 企业微信的企业与应用配置表
CREATE TABLE [weixin_basic] (
    [CorpID] NVARCHAR(64) NOT NULL,
    [agentSecret] NVARCHAR(128) NULL
);

CREATE TABLE [WeiXin_Agent] (
    [ID] INT NOT NULL PRIMARY KEY,
    [AgentID] INT NOT NULL,
    [Secret] NVARCHAR(128) NOT NULL,
    [Token] NVARCHAR(64) NULL,
    [EncodingAESKey] NVARCHAR(64) NULL
);
