create table JJ_Projects (
    PROJECT_KEY  NUMBER(10) primary key,
    PROJECT_NAME VARCHAR2(50) not null
);

create table JJ_Project_MembersByKey (
    PROJECT_KEY  NUMBER(10) not null,
    FILE_NAME    VARCHAR2(100) not null,
    ORDER_NO     NUMBER(10),
    DESTINATION  VARCHAR2(200),
    UPDATE_TIME  DATE,
    DESCRIPTION  VARCHAR2(200),
    EXECUTABLE   VARCHAR2(1),
    PARAMETER    VARCHAR2(200),
    CREATE_TIME  DATE
);

create table JJ_PROGRAMS (
    FILE_NAME    VARCHAR2(100) primary key,
    FILE_SIZE    NUMBER(10),
    VERSION_DATE DATE,
    IMAGE        BLOB
);
