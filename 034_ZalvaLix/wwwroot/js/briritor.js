// The web client's start: asks the server for the page's content (CreateContent, with the page's
// content type as the event type) and applies the answer: HTML blocks into the elements they name,
// then the client models of its scripts, each drawn with the DevExtreme widgets it names (jQuery
// and DevExtreme come from the page, Index.cshtml), then the navigation it asks for (a partial one
// names the content the answer holds, so it only changes the address). The widgets send their
// events back (HandleEvent) and their answers are applied the same way. An error answer is the
// server's error page and replaces the document.
const token = document.querySelector('meta[name="request-verification-token"]')?.content ?? '';
const startup = window.briritorStartup ?? {};
let sessionId = '';

const theme = document.createElement('link');
theme.rel = 'stylesheet';
theme.href = '/lib/devextreme-dist/css/dx.light.css';
document.head.querySelector('link[rel="stylesheet"]').before(theme);

async function post(action, body) {
    const response = await fetch(action, {
        method: 'POST',
        headers: {
            'Content-Type': 'application/json',
            'RequestVerificationToken': token,
            'X-briritor-sessionid': sessionId
        },
        body: JSON.stringify(body)
    });
    sessionId = response.headers.get('X-briritor-sessionid') ?? sessionId;
    const text = await response.text();
    if (!response.ok || !(response.headers.get('Content-Type') ?? '').includes('json')) {
        document.open();
        document.write(text);
        document.close();
        return null;
    }
    return text ? JSON.parse(text) : {};
}

function start() {
    return post('/Briritor/CreateContent', { type: startup.contentType, url: window.location.href, urlQuery: window.location.search })
        .then(apply);
}

function send(event) {
    return post('/Briritor/HandleEvent', event).then(apply);
}

function apply(answer) {
    for (const block of answer?.html ?? []) {
        const element = document.getElementById(block.sourceid);
        if (!element) continue;
        if (block.inserttype === 'outer') element.outerHTML = block.content;
        else if (block.inserttype === 'inner') element.innerHTML = block.content;
        else element.insertAdjacentHTML('beforeend', block.content);
    }
    if (answer?.pageTitle) document.title = answer.pageTitle;
    for (const script of answer?.script ?? []) {
        draw[script.scriptType]?.(script.content);
    }
    for (const navigation of answer?.navigation ?? []) {
        if (!navigation.href) continue;
        if (navigation.navigateTo === 'same-window') window.location.assign(navigation.href);
        else if (navigation.navigateTo === 'replace') window.location.replace(navigation.href);
        else if (navigation.navigateTo === 'partial') history.pushState(null, '', navigation.href);
        else if (navigation.navigateTo === 'partial-replace') history.replaceState(null, '', navigation.href);
        else window.open(navigation.href);
    }
    return answer;
}

// The element a model names; one that the answer's HTML holds no place for is made in parent.
function place(id, parent) {
    let element = document.getElementById(id);
    if (!element && id && parent) {
        element = document.createElement('div');
        element.id = id;
        parent.append(element);
    }
    return element;
}

// The login field names are the first two of eData; each character of a value is sent after ten
// others (EncryptedLoginData.DecryptString reads every eleventh).
function scramble(value) {
    const letters = 'abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789';
    const random = () => Array.from(crypto.getRandomValues(new Uint8Array(10)), b => letters[b % letters.length]).join('');
    return (value ?? '').split('').map(c => random() + c).join('');
}

// A menu or toolbar item's command: the data set's action (the item's command is its operation).
function command(item) {
    if (item?.command && !item.items?.length) send({ type: 'Action', subtype: item.command, sender: item.senderId, buttonId: item.id });
}

// A toolbar's items (widget and options each), with the events they send.
function toolbarItems(items, clickEventName) {
    return (items ?? []).map(item => {
        const options = { ...item.options };
        const click = buttonId => buttonId && send({ type: clickEventName, buttonId });
        switch (item.widget) {
            case 'dxMenu':
                options.onItemClick = e => clickEventName ? click(e.itemData.id) : command(e.itemData);
                break;
            case 'dxDropDownButton':
                Object.assign(options, { keyExpr: 'key', displayExpr: 'value' });
                options.onItemClick = e => click(e.itemData.key);
                break;
            case 'dxSelectBox':
                options.onItemClick = e => click(e.itemData[options.valueExpr ?? 'id']);
                break;
            case 'dxButton':
                options.onClick = () => clickEventName ? click(options.id) : command(options);
                break;
        }
        return { ...item, options };
    });
}

// A message dialog: a popup with the message; its buttons close it, and the close sends the
// dialog's close event with the button's command as the result.
function messageDialog(model) {
    const host = document.createElement('div');
    (document.getElementById(model.containerId) ?? document.body).append(host);
    let result = '';
    const popup = $(host).dxPopup({
        ...model.options,
        visible: true,
        contentTemplate: () => $('<div>').html(model.contentHtml ?? ''),
        toolbarItems: (model.options?.toolbarItems ?? []).map(item => ({
            ...item,
            options: { ...item.options, onClick: () => { result = item.options?.command ?? ''; popup.hide(); } }
        })),
        onHidden: async () => {
            popup.dispose();
            host.remove();
            if (model.closeEventTypeName) await send({ type: model.closeEventTypeName, result });
            if (model.reloadOnClose) await start();
        }
    }).dxPopup('instance');
}

// A sub-view: a popup with the given options over the page, holding its content HTML and its
// view's client models drawn in it as the page draws a view; its close sends the sub-view's close
// event with the view as sender.
function subView(model) {
    const host = place(model.containerId, document.body);
    const popup = $(host).dxPopup({
        ...model.options,
        visible: true,
        contentTemplate: () => $('<div>').html(model.contentHtml ?? ''),
        onShown: () => model.contentScript && draw.view(model.contentScript),
        onHidden: async () => {
            popup.dispose();
            host.remove();
            if (model.closeEventTypeName) await send({ type: model.closeEventTypeName, sender: model.viewId });
        }
    }).dxPopup('instance');
}

// A data set (dxTreeList, or dxDataGrid for a flat one): its rows come from the shaping request
// (DS_ShapeData), which the grid sends with its paging, sorting and filtering; a cell's value is
// its value field. A row click opens the row (DS_CellNavigation).
function dataSet(model, element) {
    const { keyExpr, dataSource, ...options } = model.options ?? {};
    const sender = model.presentationObjectId;
    const columns = (options.columns ?? []).map(column => column.isSelectionColumn ? column : { ...column, dataField: column.dataField ?? column.name });
    const store = new DevExpress.data.CustomStore({
        key: keyExpr ?? 'rowId',
        load: async loadOptions => {
            const event = { type: 'DS_ShapeData', sender };
            for (const name of ['skip', 'take', 'requireTotalCount', 'sort', 'filter', 'group', 'totalSummary', 'groupSummary']) {
                const value = loadOptions[name];
                if (value !== undefined && value !== null) event[name] = typeof value === 'object' ? JSON.stringify(value) : String(value);
            }
            const content = (await send(event))?.controlData?.find(d => d.sender === sender)?.content ?? {};
            const rows = (content.data ?? []).map(row => {
                const values = { ...row, cells: {} };
                for (const column of columns) {
                    if (row[column.name] instanceof Object) {
                        values.cells[column.name] = row[column.name];
                        values[column.name] = row[column.name].value;
                    }
                }
                return values;
            });
            return { data: rows, totalCount: content.totalCount ?? rows.length };
        }
    });
    const grid = model.isDataGrid ? 'dxDataGrid' : 'dxTreeList';
    $(element)[grid]({
        ...options,
        columns,
        dataSource: store,
        remoteOperations: options.remoteOperations ?? (model.isDataGrid ? true : { filtering: true, sorting: true, grouping: true }),
        dataStructure: 'plain',
        onEditingStart: e => { e.cancel = !e.data?.cells?.[e.column?.name]?.isEditable; },
        onCellClick: e => {
            if (e.rowType === 'data' && e.data.canNavigate && !e.column?.isSelectionColumn) {
                send({ type: model.cellNavigationServerEventName, sender, row: e.key });
            }
        }
    });
}

// An explorer (a designer's tree): a dxTreeList whose nodes come from the expand event, sent with
// the ids of the nodes to open (the root's is empty); its answer lists them flat, each with its parent.
function explorer(model, element) {
    const { treeListOptions, expandNodePresentationEventType } = model.tree ?? {};
    const sender = model.presentationObjectId;
    $(element).dxTreeList({
        ...treeListOptions,
        dataSource: new DevExpress.data.CustomStore({
            key: treeListOptions?.keyExpr ?? 'id',
            load: async loadOptions => {
                const answer = await send({ type: expandNodePresentationEventType, sender, nodes: loadOptions.parentIds ?? [''] });
                return answer?.controlData?.find(d => d.sender === sender)?.items ?? [];
            }
        })
    });
}

// The controls of a view: a presentation control's toolbar and presentation object, in places
// made in the element of its presentation object.
function control(model, parent) {
    switch (model?.type) {
        case 'presentation-control': {
            const element = document.getElementById(model.presentationObject?.presentationObjectId) ?? parent;
            control(model.toolbar, element);
            control(model.presentationObject, element);
            break;
        }
        case 'presentation-toolbar':
            $(place(model.containerId, parent)).dxToolbar({ ...model.content, items: toolbarItems(model.content?.items) });
            break;
        case 'Presentation':
            if (model.clientPresentationType === 'hierarchyDataSet') dataSet(model, place(model.containerId, parent));
            else if (model.clientPresentationType === 'explorer') explorer(model, place(model.tree?.containerId, place(model.containerId, parent)));
            break;
    }
}

const draw = {
    'login': model => {
        const [userField, passwordField] = (model.eData ?? '').split(';');
        const inputs = [];
        const login = () => post('/Briritor/HandleEvent', {
            type: 'Login',
            [userField]: scramble(inputs[0]?.option('value')),
            [passwordField]: scramble(inputs[1]?.option('value'))
        }).then(answer => answer && (answer.html || answer.script || answer.navigation ? apply(answer) : start()));
        for (const item of model.controls ?? []) {
            const element = document.getElementById(item.containerId);
            if (!element) continue;
            if (item.type === 'TextInput') {
                // the user name, then the password
                inputs.push($(element).dxTextBox({ ...item.options, mode: inputs.length === 1 ? 'password' : 'text', onEnterKey: login }).dxTextBox('instance'));
            } else if (item.type === 'Button') {
                $(element).dxButton({ ...item.options, onClick: login });
            }
        }
    },
    'masthead': model => {
        $(place(model.containerId)).dxToolbar({ ...model.content, items: toolbarItems(model.content?.items, model.clickServerEventName) });
    },
    'breadcrumb': model => {
        const element = place(model.containerId);
        if (!element) return;
        const steps = document.createElement('div');
        steps.className = 'briritor-breadcrumb';
        for (const step of model.steps ?? []) {
            const item = document.createElement(step.clickable ? 'a' : 'span');
            item.className = 'briritor-breadcrumb-step';
            item.textContent = step.title;
            if (step.clickable) {
                item.href = step.url;
                item.onclick = e => { e.preventDefault(); send({ type: 'NavigateAppLink', arg: step.url }); };
            }
            steps.append(item);
        }
        element.replaceChildren(steps);
    },
    'mainnavigationmenu': model => {
        $(place(model.containerId)).dxTreeView({
            ...model.treeViewOptions,
            items: model.items ?? [],
            onItemClick: e => e.itemData.command && send({ type: 'NavigateAppLink', arg: e.itemData.command })
        });
    },
    'view': model => {
        const element = place(model.containerId);
        for (const item of model.controls ?? []) control(item, element);
    },
    'message-dialog': messageDialog,
    'sub-view': subView,
    // the server keeps a navigation's view back until the client asks for it (a Navigate button,
    // a row that opens its item)
    'ExecutePendingEvent': () => send({ type: 'ExecutePendingEvent' })
};

start();
