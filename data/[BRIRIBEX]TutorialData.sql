-- Builds [BRIRIBEX]TutorialData.db (sqlite3 db < this file).
CREATE TABLE tutorials (tutornumber INTEGER, tutorcode TEXT, windowtype TEXT, appeartype TEXT, hilightobject TEXT, rewardtype TEXT, rewardcode TEXT, rewardcount INTEGER);
INSERT INTO tutorials VALUES (1, 'TUTOR_DRAW', 'TYPE2', 'AUTO', 'IGM_CURR_SHAPE', '', '', 0);
INSERT INTO tutorials VALUES (2, 'TUTOR_MISSION', 'TYPE2', 'AUTO', 'IGM_MISSION', '', '', 0);
INSERT INTO tutorials VALUES (3, 'TUTOR_ITEMS', 'TYPE2', 'AUTO', 'IGM_ITEMS', 'ITEM', 'IT_MINIHAM', 1);
