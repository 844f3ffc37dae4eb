-- The rows that the example import needs: the directory configuration that resource 1 (the
-- enrollment center) searches through, the required questions 1 and 2 with their prompts, and
-- the custom question 1. Safe to load twice.
INSERT INTO "LdapConfiguration" ("ldapConfigurationId", "bindPath") VALUES
    (1, 'LDAP://localhost/DC=example,DC=com')
    ON CONFLICT DO NOTHING;
INSERT INTO "LdapConfigurationResource" ("ldapConfigurationResourceId", "ldapConfigurationId", "resourceId") VALUES
    (1, 1, 1)
    ON CONFLICT DO NOTHING;
INSERT INTO "Challenge" ("challengeID", "validationRegex", "validationMessage", "responseType") VALUES
    (1, '^.{2,}$', 'Answer with two characters or more.', 1),
    (2, '^[A-Za-z ]+$', 'Answer with letters only.', 1)
    ON CONFLICT DO NOTHING;
INSERT INTO "ChallengeCustom" ("challengeCustomID") VALUES (1) ON CONFLICT DO NOTHING;
INSERT INTO "LocalizableAttribute" ("localizableAttributeId", "parentObjectType", "parentId", "name") VALUES
    (1, 1, 1, 'Prompt'),
    (2, 1, 2, 'Prompt')
    ON CONFLICT DO NOTHING;
DELETE FROM "localizableAttributeValue" WHERE "localizableAttributeId" IN (1, 2);
INSERT INTO "localizableAttributeValue" ("localizableAttributeId", "value") VALUES
    (1, 'What was the name of your first pet?'),
    (2, 'In what city were you born?');
