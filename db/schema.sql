-- The ZenraLix scheduling database for PostgreSQL: tables, seed data, and one function per
-- stored procedure that SqlDataContext calls, taking its parameters by their names.

CREATE TABLE rule_type (
    rule_type_id   int PRIMARY KEY,
    rule_type_name text NOT NULL UNIQUE,
    description    text
);

CREATE TABLE scheduling_rule (
    rule_id          serial PRIMARY KEY,
    rule_type_id     int NOT NULL REFERENCES rule_type,
    rule_name        text NOT NULL,
    rule_desc        text,
    rule_action_type text NOT NULL
);

CREATE TABLE schedule_template (
    schedule_id        serial PRIMARY KEY,
    rule_id            int NOT NULL REFERENCES scheduling_rule,
    client_id          int NOT NULL,
    property_id        int NOT NULL,
    document_id        int,
    interval_type      int NOT NULL,
    interval_operation int NOT NULL,
    interval_value     int NOT NULL DEFAULT 0,
    hours              int,
    minutes            int,
    seconds            int,
    is_recurring       boolean NOT NULL DEFAULT false,
    active             int NOT NULL DEFAULT 0,
    decision_criteria  text,
    user_id            int,
    created_date_utc   timestamp NOT NULL DEFAULT (now() AT TIME ZONE 'utc'),
    modified_date_utc  timestamp
);

-- days: Monday .. Sunday
CREATE TABLE schedule_day_of_week (
    day_of_week_id serial PRIMARY KEY,
    schedule_id    int NOT NULL UNIQUE REFERENCES schedule_template ON DELETE CASCADE,
    days           boolean[] NOT NULL
);

-- days: 1 .. 31
CREATE TABLE schedule_day_of_month (
    day_of_month_id serial PRIMARY KEY,
    schedule_id     int NOT NULL UNIQUE REFERENCES schedule_template ON DELETE CASCADE,
    days            boolean[] NOT NULL
);

CREATE TABLE schedule_job_mapping (
    mapping_id        serial PRIMARY KEY,
    trigger_id        int NOT NULL,
    client_id         int NOT NULL,
    property_id       int NOT NULL,
    rule_id           int NOT NULL,
    schedule_id       int NOT NULL,
    job_name          text,
    job_group         text,
    trigger_name      text,
    trigger_group     text,
    is_cancelled      boolean NOT NULL DEFAULT false,
    is_recurring      boolean NOT NULL DEFAULT false,
    user_id           int,
    reference_id      int,
    reference_type_id int,
    created_date_utc  timestamp NOT NULL DEFAULT (now() AT TIME ZONE 'utc'),
    modified_date_utc timestamp
);

CREATE TABLE schedule_action_execution (
    execution_id     serial PRIMARY KEY,
    client_id        int,
    property_id      int,
    trigger_id       int,
    trigger_name     text,
    action_name      text,
    status           text NOT NULL,
    error_desc       text,
    user_id          int,
    created_date_utc timestamp NOT NULL DEFAULT (now() AT TIME ZONE 'utc')
);

CREATE TABLE schedule_trigger_execution_history (
    history_id         serial PRIMARY KEY,
    client_id          int,
    property_id        int,
    trigger_id         int,
    trigger_name       text,
    status             text NOT NULL,
    instance           text,
    next_fire_time_utc timestamp,
    error_desc         text,
    user_id            int,
    created_date_utc   timestamp NOT NULL DEFAULT (now() AT TIME ZONE 'utc')
);

CREATE SEQUENCE schedule_trigger_id_seq;

INSERT INTO rule_type (rule_type_id, rule_type_name, description) VALUES
    (1, 'ReservationRule', 'Reservation status change'),
    (2, 'DepartureDateRule', 'Reservation departure date'),
    (3, 'ArrivalDateRule', 'Reservation arrival date'),
    (4, 'RoomRule', 'Room change'),
    (5, 'RateRule', 'Rate change'),
    (6, 'DateRule', 'Date change'),
    (7, 'NoRule', 'No rule');

INSERT INTO scheduling_rule (rule_type_id, rule_name, rule_desc, rule_action_type)
SELECT rule_type_id, rule_type_name, description, 'ZenraLix.Scheduler.Action.DummyAction' FROM rule_type;

-- Each rule with its rule type and each of its schedule templates, as Get_Scheduler_Rules returns them.
CREATE VIEW scheduler_rules AS
SELECT r.rule_id AS RuleId, r.rule_name AS RuleName, r.rule_desc AS RuleDesc, r.rule_action_type AS RuleActionType,
       t.rule_type_id AS RuleTypeId, t.rule_type_name AS RuleTypeName, t.description AS Description,
       s.client_id AS ClientId, s.property_id AS PropertyId, s.schedule_id AS ScheduleId,
       s.interval_type AS IntervalType, s.interval_operation AS IntervalOperation, s.interval_value AS Interval,
       s.hours AS Hours, s.minutes AS Minutes, s.seconds AS Seconds, s.is_recurring AS IsRecurring,
       s.active AS Active, s.decision_criteria AS DecisionCriteria,
       w.day_of_week_id AS DayOfWeekId,
       w.days[1] AS DayMonday, w.days[2] AS DayTuesday, w.days[3] AS DayWednesday, w.days[4] AS DayThursday,
       w.days[5] AS DayFriday, w.days[6] AS DaySaturday, w.days[7] AS DaySunday,
       m.day_of_month_id AS DayOfMonthId,
       m.days[1] AS Day1, m.days[2] AS Day2, m.days[3] AS Day3, m.days[4] AS Day4, m.days[5] AS Day5, m.days[6] AS Day6,
       m.days[7] AS Day7, m.days[8] AS Day8, m.days[9] AS Day9, m.days[10] AS Day10, m.days[11] AS Day11, m.days[12] AS Day12,
       m.days[13] AS Day13, m.days[14] AS Day14, m.days[15] AS Day15, m.days[16] AS Day16, m.days[17] AS Day17, m.days[18] AS Day18,
       m.days[19] AS Day19, m.days[20] AS Day20, m.days[21] AS Day21, m.days[22] AS Day22, m.days[23] AS Day23, m.days[24] AS Day24,
       m.days[25] AS Day25, m.days[26] AS Day26, m.days[27] AS Day27, m.days[28] AS Day28, m.days[29] AS Day29, m.days[30] AS Day30,
       m.days[31] AS Day31
FROM scheduling_rule r
JOIN rule_type t ON t.rule_type_id = r.rule_type_id
LEFT JOIN schedule_template s ON s.rule_id = r.rule_id
LEFT JOIN schedule_day_of_week w ON w.schedule_id = s.schedule_id
LEFT JOIN schedule_day_of_month m ON m.schedule_id = s.schedule_id;

CREATE FUNCTION Get_Scheduler_Rules(ClientId int DEFAULT 0, PropertyId int DEFAULT 0, RuleTypeName text DEFAULT NULL, ScheduleId int DEFAULT 0)
RETURNS SETOF scheduler_rules LANGUAGE sql AS $$
    SELECT * FROM scheduler_rules v
    WHERE (Get_Scheduler_Rules.RuleTypeName IS NULL OR v.RuleTypeName = Get_Scheduler_Rules.RuleTypeName)
      AND (COALESCE(Get_Scheduler_Rules.ClientId, 0) = 0 OR v.ClientId = Get_Scheduler_Rules.ClientId)
      AND (COALESCE(Get_Scheduler_Rules.PropertyId, 0) = 0 OR v.PropertyId = Get_Scheduler_Rules.PropertyId)
      AND (COALESCE(Get_Scheduler_Rules.ScheduleId, 0) = 0 OR v.ScheduleId = Get_Scheduler_Rules.ScheduleId)
    ORDER BY v.RuleId, v.ScheduleId
$$;

-- The flags of a ScheduleDayOfWeek or ScheduleDayOfMonth as XmlSerializer writes it, in the order of names.
CREATE FUNCTION day_flags(doc text, names text[]) RETURNS boolean[] LANGUAGE sql AS $$
    SELECT array_agg(COALESCE((xpath('/*/' || n || '/text()', x.parsed))[1]::text = 'true', false) ORDER BY i)
    FROM (SELECT xmlparse(DOCUMENT regexp_replace(doc, '^\s*<\?xml[^>]*\?>', '')) AS parsed) x,
         unnest(names) WITH ORDINALITY AS u(n, i)
$$;

-- Replaces a template's day-of-week and day-of-month rows with the ones that the XML documents give.
CREATE FUNCTION save_schedule_days(schedule int, week_xml text, month_xml text) RETURNS void LANGUAGE plpgsql AS $$
BEGIN
    IF week_xml IS NOT NULL THEN
        DELETE FROM schedule_day_of_week WHERE schedule_id = schedule;
        INSERT INTO schedule_day_of_week (schedule_id, days)
        VALUES (schedule, day_flags(week_xml, ARRAY['OnMonday', 'OnTuesday', 'OnWednesday', 'OnThursday', 'OnFriday', 'OnSaturday', 'OnSunday']));
    END IF;
    IF month_xml IS NOT NULL THEN
        DELETE FROM schedule_day_of_month WHERE schedule_id = schedule;
        INSERT INTO schedule_day_of_month (schedule_id, days)
        VALUES (schedule, day_flags(month_xml, ARRAY(SELECT 'OnDay' || d FROM generate_series(1, 31) d)));
    END IF;
END
$$;

CREATE FUNCTION Create_Schedule_Template(RuleType int, ClientId int, PropertyId int, IntervalType int, IntervalOperation int,
    "interval" int DEFAULT 0, Hours int DEFAULT NULL, Minutes int DEFAULT NULL, Seconds int DEFAULT NULL, IsRecurring boolean DEFAULT false,
    DayOfWeekXml text DEFAULT NULL, DayOfMonthXml text DEFAULT NULL, UserId int DEFAULT NULL, DecisionCriteria text DEFAULT NULL,
    Active int DEFAULT 0, DocumentId int DEFAULT NULL)
RETURNS TABLE (RetId int) LANGUAGE plpgsql AS $$
DECLARE
    new_id int;
BEGIN
    INSERT INTO schedule_template (rule_id, client_id, property_id, document_id, interval_type, interval_operation, interval_value,
                                   hours, minutes, seconds, is_recurring, active, decision_criteria, user_id)
    SELECT r.rule_id, ClientId, PropertyId, DocumentId, IntervalType, IntervalOperation, COALESCE("interval", 0),
           Hours, Minutes, Seconds, COALESCE(IsRecurring, false), COALESCE(Active, 0), DecisionCriteria, UserId
    FROM scheduling_rule r WHERE r.rule_type_id = RuleType ORDER BY r.rule_id LIMIT 1
    RETURNING schedule_id INTO new_id;
    IF new_id IS NULL THEN
        RAISE EXCEPTION 'No rule of rule type %', RuleType;
    END IF;
    PERFORM save_schedule_days(new_id, DayOfWeekXml, DayOfMonthXml);
    RETURN QUERY SELECT new_id;
END
$$;

CREATE FUNCTION update_Schedule_Template(RuleId int, ClientId int, PropertyId int, ScheduleId int, IntervalType int, IntervalOperation int,
    "interval" int DEFAULT 0, Hours int DEFAULT NULL, Minutes int DEFAULT NULL, Seconds int DEFAULT NULL, IsRecurring boolean DEFAULT false,
    UserId int DEFAULT NULL, DayOfWeekXml text DEFAULT NULL, DayOfMonthXml text DEFAULT NULL, Active int DEFAULT 0)
RETURNS void LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    UPDATE schedule_template
    SET rule_id = COALESCE(NULLIF(RuleId, 0), rule_id), client_id = ClientId, property_id = PropertyId,
        interval_type = IntervalType, interval_operation = IntervalOperation, interval_value = COALESCE("interval", 0),
        hours = Hours, minutes = Minutes, seconds = Seconds, is_recurring = COALESCE(IsRecurring, false),
        active = COALESCE(Active, 0), user_id = UserId, modified_date_utc = now() AT TIME ZONE 'utc'
    WHERE schedule_id = ScheduleId;
    PERFORM save_schedule_days(ScheduleId, DayOfWeekXml, DayOfMonthXml);
END
$$;

CREATE FUNCTION Insert_ScheduleJob_Mapping(ClientId int, PropertyId int, RuleId int, ScheduleId int, JobName text, TriggerName text,
    JobGroup text, TriggerGroup text, IsCancelled text, IsRecurring boolean, UserId int, TriggerID int, ReferenceID int, ReferenceTypeID int)
RETURNS TABLE (RetId int) LANGUAGE sql AS $$
    INSERT INTO schedule_job_mapping (client_id, property_id, rule_id, schedule_id, job_name, trigger_name, job_group, trigger_group,
                                      is_cancelled, is_recurring, user_id, trigger_id, reference_id, reference_type_id)
    VALUES (ClientId, PropertyId, RuleId, ScheduleId, JobName, TriggerName, JobGroup, TriggerGroup,
            COALESCE(IsCancelled::boolean, false), COALESCE(IsRecurring, false), UserId, TriggerID, ReferenceID, ReferenceTypeID)
    RETURNING mapping_id
$$;

CREATE FUNCTION Get_ScheduleTrigger_Details(ClientId int, PropertyId int, ScheduleId int, ReferenceId int DEFAULT 0)
RETURNS TABLE (RuleId int, JobName text, JobGroup text, TriggerName text, TriggerId int, TriggerGroup text, IsCancelled boolean)
LANGUAGE sql AS $$
    SELECT rule_id, job_name, job_group, trigger_name, trigger_id, trigger_group, is_cancelled
    FROM schedule_job_mapping
    WHERE client_id = ClientId AND property_id = PropertyId AND schedule_id = ScheduleId
      AND (COALESCE(ReferenceId, 0) = 0 OR reference_id = ReferenceId)
    ORDER BY mapping_id
$$;

CREATE FUNCTION Cancel_Schedule_Trigger(TriggerID int, UserId int) RETURNS void LANGUAGE sql AS $$
    UPDATE schedule_job_mapping SET is_cancelled = true, user_id = UserId, modified_date_utc = now() AT TIME ZONE 'utc'
    WHERE trigger_id = TriggerID
$$;

CREATE FUNCTION Delete_Schedule_Trigger(TriggerID int) RETURNS void LANGUAGE sql AS $$
    DELETE FROM schedule_job_mapping WHERE trigger_id = TriggerID
$$;

CREATE FUNCTION Insert_ScheduleAction_Execution(ClientId int, PropertyId int, TriggerName text, ActionName text, ErrorDesc text,
    Status text, UserId int, TriggerID int)
RETURNS TABLE (RetId int) LANGUAGE sql AS $$
    INSERT INTO schedule_action_execution (client_id, property_id, trigger_name, action_name, error_desc, status, user_id, trigger_id)
    VALUES (ClientId, PropertyId, TriggerName, ActionName, ErrorDesc, Status, UserId, TriggerID)
    RETURNING execution_id
$$;

CREATE FUNCTION Insert_ScheduleTrigger_ExecutionHistory(ClientId int, PropertyId int, TriggerName text, Status text, Instance text,
    NextFireTimeUtc timestamp, ErrorDesc text, UserId int, TriggerID int)
RETURNS TABLE (RetId int) LANGUAGE sql AS $$
    INSERT INTO schedule_trigger_execution_history (client_id, property_id, trigger_name, status, instance, next_fire_time_utc,
                                                    error_desc, user_id, trigger_id)
    VALUES (ClientId, PropertyId, TriggerName, Status, Instance, NextFireTimeUtc, ErrorDesc, UserId, TriggerID)
    RETURNING history_id
$$;

CREATE FUNCTION get_Next_ScheduleTriggerID() RETURNS int LANGUAGE sql AS $$
    SELECT nextval('schedule_trigger_id_seq')::int
$$;
