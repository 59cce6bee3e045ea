-- Builds [BRIRIBEX]QuestData.db (sqlite3 db < this file).
CREATE TABLE episode_quest (questid INTEGER, value2 INTEGER, icon TEXT);
INSERT INTO episode_quest VALUES (101, 5, 'quest_stage');
INSERT INTO episode_quest VALUES (102, 11, 'quest_stage');
INSERT INTO episode_quest VALUES (103, 17, 'quest_stage');
INSERT INTO episode_quest VALUES (201, 22, 'quest_stage');
INSERT INTO episode_quest VALUES (202, 28, 'quest_stage');
INSERT INTO episode_quest VALUES (203, 34, 'quest_stage');
