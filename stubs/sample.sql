-- Stand-in for a database made by the builder.
CREATE TABLE Software (Oid, SoftwareTitle, TrialActivationSerial, TrialPeriodDays, Security, ImageSplashScreen);
INSERT INTO Software VALUES ('8a1c5a52-7e0b-4d8e-9a51-0c2f3e9b7d01', 'Sample Orders', 'QB-7F3K-22XM', 3, 0,
    x'89504E470D0A1A0A0000000D49484452000000A00000003C0103000000DBA5235600000003504C5445285AA007A63CB4000000124944415478DA63601805A360148C82E10F0004EC000127CED6530000000049454E44AE426082');
CREATE TABLE Singleton (Oid);
INSERT INTO Singleton VALUES ('8a1c5a52-7e0b-4d8e-9a51-0c2f3e9b7d02');
CREATE TABLE BO (Oid, Software, BOName, AuditTrail);
INSERT INTO BO VALUES ('8a1c5a52-7e0b-4d8e-9a51-0c2f3e9b7d03', '8a1c5a52-7e0b-4d8e-9a51-0c2f3e9b7d01', 'Sales Order', 1),
    ('8a1c5a52-7e0b-4d8e-9a51-0c2f3e9b7d04', '8a1c5a52-7e0b-4d8e-9a51-0c2f3e9b7d01', 'Customer', 0);
CREATE TABLE BOProperty (Oid, BO, PropertyName, PropertyType);
INSERT INTO BOProperty VALUES ('8a1c5a52-7e0b-4d8e-9a51-0c2f3e9b7d06', '8a1c5a52-7e0b-4d8e-9a51-0c2f3e9b7d03', 'Total', 'decimal'),
    ('8a1c5a52-7e0b-4d8e-9a51-0c2f3e9b7d07', '8a1c5a52-7e0b-4d8e-9a51-0c2f3e9b7d04', 'Name', 'string');
