-- The Elbert database: the tables that PeopleEnroll reads and writes, named as the code names them.
CREATE TABLE "LdapConfiguration" (
    "ldapConfigurationId" serial PRIMARY KEY,
    "bindPath" text NOT NULL DEFAULT '',
    "filter" text,
    "username" text NOT NULL DEFAULT '',
    "password" text NOT NULL DEFAULT ''
);

CREATE TABLE "LdapConfigurationResource" (
    "ldapConfigurationResourceId" serial PRIMARY KEY,
    "ldapConfigurationId" integer NOT NULL REFERENCES "LdapConfiguration",
    "resourceId" integer NOT NULL
);

CREATE TABLE "User" (
    "userID" serial PRIMARY KEY,
    "guid" bytea NOT NULL UNIQUE,
    "enrollmentDate" timestamp,
    "lockoutDate" timestamp,
    "ldapConfigurationId" integer NOT NULL REFERENCES "LdapConfiguration",
    "alternateEmail" text
);

CREATE TABLE "Challenge" (
    "challengeID" serial PRIMARY KEY,
    "validationRegex" text,
    "validationMessage" text,
    "responseType" integer NOT NULL
);

CREATE TABLE "ChallengeCustom" (
    "challengeCustomID" serial PRIMARY KEY
);

CREATE TABLE "Enrollment" (
    "enrollmentID" serial PRIMARY KEY,
    "userID" integer NOT NULL REFERENCES "User",
    "prompt" text,
    "response" text,
    "regex" text,
    "validationMessage" text,
    "responseType" integer NOT NULL,
    "enrollmentSource" integer NOT NULL
);

-- The prompts of the questions: parentObjectType 1 is a Challenge, 2 a ChallengeCustom.
CREATE TABLE "LocalizableAttribute" (
    "localizableAttributeId" serial PRIMARY KEY,
    "parentObjectType" integer NOT NULL,
    "parentId" integer NOT NULL,
    "name" text NOT NULL
);

CREATE TABLE "localizableAttributeValue" (
    "localizableAttributeId" integer NOT NULL REFERENCES "LocalizableAttribute",
    "value" text NOT NULL
);
