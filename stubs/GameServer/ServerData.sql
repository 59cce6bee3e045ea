-- Stand-in for the game server's own tables (not sent to the client): settings, rewards and events the server hands out.
CREATE TABLE settings (key TEXT, value TEXT);
INSERT INTO settings VALUES ('start_coin', '1000'), ('start_ruby', '10'), ('start_item', '3'), ('continue_ruby', '5'),
 ('heart_coin_cooltime', '3600'), ('friend_heart_cooltime', '3600'), ('roulette_cooltime', '3600'), ('roulette_max', '5'),
 ('challenge_timelimit', '120'), ('set_reward_interval', '86400'), ('episode_quest_ruby', '10'), ('mail_days', '7'), ('package_days', '7');
-- what a new user finds in the mailbox (attachtype: 1 ruby, 2 heart, 3 coin, 4 ticket RG, 5 item, 6 character, 7 free hearts, 8 ticket CG)
CREATE TABLE welcome_mail (attachtype INTEGER, attachcode TEXT, attachcount INTEGER, messagekey TEXT);
INSERT INTO welcome_mail VALUES (1, 'RUBY', 10, 'SCE_GIFTBOX_TL_01'), (3, 'COIN', 500, 'SCE_GIFTBOX_TL_01'), (2, 'HEART', 1, 'SCE_GIFTBOX_TL_01'),
 (4, 'TICKET_RG', 1, 'SCE_GIFTBOX_TL_01'), (5, 'IT_MINIHAM', 1, 'SCE_GIFTBOX_TL_01');
-- Facebook friends of the Facebook stand-in's test account (FB_TEST_FRIENDS' default ids) and their progress
CREATE TABLE sns_user (snsid TEXT, name TEXT, maxstage INTEGER, charcode TEXT);
INSERT INTO sns_user VALUES ('100000000000002', 'Test Friend 2', 25, 'C_RJ01_001'), ('100000000000003', 'Test Friend 3', 20, 'C_CH01_001');
-- items a stage may use, from the user's max stage on (useFlag); at most four IT_ items fill the in-game slots
CREATE TABLE item_unlock (itemcode TEXT, stage INTEGER);
INSERT INTO item_unlock VALUES ('BS_ADDTURN', 1), ('BS_CTBOMB', 1), ('BS_DBLBLOCK', 1), ('BS_SWAP', 1),
 ('IT_SGLBLOCK', 1), ('IT_MINIHAM', 1), ('IT_CTPWR', 1), ('IT_CHANGER', 1), ('IT_CLBOMB', 1);
-- episode quest goals and rewards (episode = questid / 100; CLEARSTAGE_NUM: clear stage value2 of episode_quest)
CREATE TABLE quest (questid INTEGER, questtype TEXT, maxvalue INTEGER, rewardtype TEXT, rewardcode TEXT, rewardcount INTEGER);
INSERT INTO quest VALUES (101, 'CLEARSTAGE_NUM', 1, 'RUBY', 'RUBY', 3), (102, 'CLEARSTAGE_NUM', 1, 'COIN', 'COIN', 300), (103, 'CLEARSTAGE_NUM', 1, 'RUBY', 'RUBY', 5),
 (201, 'CLEARSTAGE_NUM', 1, 'RUBY', 'RUBY', 3), (202, 'CLEARSTAGE_NUM', 1, 'COIN', 'COIN', 300), (203, 'CLEARSTAGE_NUM', 1, 'RUBY', 'RUBY', 5);
-- stage-clear event: first clear of these stages pays the reward
CREATE TABLE stage_clear_event (stage INTEGER, rewardtype TEXT, rewardcode TEXT, rewardcount INTEGER);
INSERT INTO stage_clear_event VALUES (3, 'COIN', 'COIN', 300), (6, 'RUBY', 'RUBY', 5), (10, 'TICKET', 'TICKET_RG', 1);
-- roulette (gachacode ROULETTE) and mystery-box rewards (G_BTBOX_01..05), in random_box_data's layout
CREATE TABLE reward_box (gachacode TEXT, resulttype TEXT, resultcode TEXT, resultcount INTEGER, constant INTEGER, icon TEXT);
INSERT INTO reward_box VALUES ('ROULETTE', 'RUBY', 'RUBY', 1, 10, 'icon_ruby'), ('ROULETTE', 'COIN', 'COIN', 100, 25, 'icon_coin'),
 ('ROULETTE', 'HEART', 'HEART', 1, 20, 'icon_heart'), ('ROULETTE', 'TICKET', 'TICKET_RG', 1, 5, 'icon_ticket'),
 ('ROULETTE', 'HEARTFREE', 'HEART_30M', 1, 10, 'icon_heart_inf'), ('ROULETTE', 'BOOST', 'BS_ADDTURN', 1, 10, 'icon_bs_addturn'),
 ('ROULETTE', 'ITEM', 'IT_MINIHAM', 1, 10, 'icon_it_miniham'), ('ROULETTE', 'COIN', 'COIN', 300, 10, 'icon_coin'),
 ('G_BTBOX_01', 'COIN', 'COIN', 100, 1, ''), ('G_BTBOX_02', 'BOOST', 'BS_ADDTURN', 1, 1, ''), ('G_BTBOX_03', 'ITEM', 'IT_MINIHAM', 2, 1, ''),
 ('G_BTBOX_04', 'TICKET', 'TICKET_RG', 1, 1, ''), ('G_BTBOX_05', 'CHAR', 'C_TT01_001', 1, 1, ''), ('G_BTBOX_05', 'HEART', 'HEART', 5, 1, '');
-- the day's notices (lounge eventList): banners the notice popup lists (bannerEvents); popup 1 also opens alone first
-- (sysBannerEvents). imgurl/imgurl2 (banner, detail image) are paths on the data server.
CREATE TABLE notice (eventid INTEGER, eventtype TEXT, imgurl TEXT, imgurl2 TEXT, popup INTEGER);
INSERT INTO notice VALUES (101, 'EV_NOTICE', 'notice/banner_101.png', 'notice/detail_101.png', 1), (102, 'EV_NOTICE', 'notice/banner_102.png', 'notice/detail_102.png', 0);
-- mass messages: each is sent once to every user on entering the lobby (msgtype STR_KEY: msgkey from the string table,
-- else msginput as it is) and its reward is granted with it
CREATE TABLE mass_message (msgid INTEGER, msgtype TEXT, msgkey TEXT, msginput TEXT, rewardtype TEXT, rewardcode TEXT, rewardcount INTEGER);
INSERT INTO mass_message VALUES (1, 'STR_KEY', 'MASS_MSG_01', '', '', '', 0);
